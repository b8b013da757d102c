/*
 * Base for load dependencies; GetFileDependency wraps a file path as a FileDependency.
 */
namespace VALRELIO.Runtime.Core.Loaders
{
    class Dependency
    {
        internal static Dependency GetFileDependency(string fullName)
        {
            return new FileDependency() { FullName = fullName };
        }
    }
}
