using System;
using System.Reflection.Emit;
using VALRELIO.Runtime.Core.Emit;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    public class Product
    {
        public Product(string name, int quantity)
        {
            Name = name;
            Quantity = quantity;
        }

        public string Name { get; private set; }
        public int Quantity { get; private set; }
    }

    /// <summary>
    /// A caller's generator: the key is the type to create.
    /// </summary>
    public class ProductAssemblyGenerator : DynamicAssemblyGenerator
    {
        public static readonly ProductAssemblyGenerator Instance = new ProductAssemblyGenerator();

        private ProductAssemblyGenerator()
            : base("VALRELIO.Runtime.Tests.Dynamic")
        {
        }

        protected override DynamicTypeGenerator GetTypeGenerator(AssemblyBuilder asmBuilder, ModuleBuilder modBuilder)
        {
            return new KeyTypeGenerator(asmBuilder, modBuilder);
        }

        private class KeyTypeGenerator : DynamicTypeGenerator
        {
            public KeyTypeGenerator(AssemblyBuilder asmBuilder, ModuleBuilder modBuilder)
                : base(asmBuilder, modBuilder)
            {
            }

            protected internal override bool GetTypes(object key, out Type[] types)
            {
                types = key is Type ? new[] { (Type)key } : null;
                return types != null;
            }
        }
    }

    public class ProductFactory : DynamicObjectFactory
    {
        protected override Type[] ArgumentTypes
        {
            get { return new[] { typeof(string), typeof(int) }; }
        }

        protected override DynamicAssemblyGenerator Generator
        {
            get { return ProductAssemblyGenerator.Instance; }
        }

        public object Create(object key, params object[] arguments)
        {
            return CreateObject(key, arguments);
        }

        public IDynamicFactory FactoryOf(object key)
        {
            return GetPair(key).Factory;
        }
    }

    public class DynamicFactoryTests
    {
        [Fact]
        public void EmittedFactoryCreatesInstancesWithConstructorArguments()
        {
            ProductFactory factory = new ProductFactory();
            Product product = (Product)factory.Create(typeof(Product), "pen", 3);
            Assert.Equal("pen", product.Name);
            Assert.Equal(3, product.Quantity);

            // The same key is served by the factory built the first time; a key without types has none.
            Assert.Same(factory.FactoryOf(typeof(Product)), factory.FactoryOf(typeof(Product)));
            Assert.Equal(7, ((Product)factory.Create(typeof(Product), "ink", 7)).Quantity);
            Assert.Null(factory.FactoryOf("no type"));
        }
    }
}
