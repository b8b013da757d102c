/*
 * Hands out a new DefaultBusinessClassLoader, with its own empty cache, on every call.
 */
namespace VALRELIO.Runtime.Core.Loaders
{
    class DefaultBusinessClassLoaderFactory : IBusinessClassLoaderFactory
    {
        public BusinessClassLoader CreateClassLoader()
        {
            return new DefaultBusinessClassLoader();
        }
    }
}
