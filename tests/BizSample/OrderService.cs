/*
 * Sample business types marked with Business names and kinds. The interface and its implementation
 * share Demo.OrderService and differ only in kind. The tests expect a service call through
 * IOrderService with "7" to return "order 7".
 */
using VALRELIO.Runtime.Core.Loaders;

namespace Demo
{
    [Business("Demo.OrderService", MetadataRuntimeType.Interface)]
    public interface IOrderService
    {
        string Describe(string orderNo);
    }

    [Business("Demo.OrderService", MetadataRuntimeType.Service)]
    internal class OrderService : IOrderService
    {
        public string Describe(string orderNo)
        {
            return "order " + orderNo;
        }
    }

    [Business("Demo.Order", MetadataRuntimeType.Entity)]
    public class Order
    {
    }

    [Business("Demo.OrderController", MetadataRuntimeType.UIController)]
    public class OrderController
    {
    }
}
