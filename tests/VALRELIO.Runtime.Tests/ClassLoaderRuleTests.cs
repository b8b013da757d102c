/*
 * Checks the precedence rules of the metadata runtime cache, which keeps one entry per full name
 * and per kind (runtime type or stream loader). An entry from the User folder wins over one from
 * the System folder. Within one folder a file loader wins over an embedded-resource loader. A
 * second entry of the same kind and rank in one folder is refused with a metadata exception whose
 * message carries a code.
 */
using System.IO;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Metadata.Engine;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    public class ClassLoaderRuleTests
    {
        /// <summary>
        /// A single file dependency is shared by every Add call; the tests only vary the folder,
        /// the type or loader, and the kind.
        /// </summary>
        private static readonly Dependency Dependency = Dependency.GetFileDependency("x.dll");

        [Fact]
        public void UserTypesComeBeforeSystemTypesAndTheSameKindTwiceInAFolderIsRefused()
        {
            MetadataRuntimeInfoDictionary cache = new MetadataRuntimeInfoDictionary();
            // Entity and Poco are separate kinds under one name, so both System entries are kept
            // side by side.
            cache.Add("Demo.Order", LoadFolder.System, typeof(string), MetadataRuntimeType.Entity, Dependency);
            cache.Add("Demo.Order", LoadFolder.System, typeof(char), MetadataRuntimeType.Poco, Dependency);
            Assert.Equal(typeof(string), cache.GetRuntimeClass("Demo.Order", MetadataRuntimeType.Entity));

            // The User entry replaces only the Entity kind; the Poco entry from System is still
            // returned below.
            cache.Add("Demo.Order", LoadFolder.User, typeof(int), MetadataRuntimeType.Entity, Dependency);
            Assert.Equal(typeof(int), cache.GetRuntimeClass("Demo.Order", MetadataRuntimeType.Entity));
            Assert.Equal(typeof(char), cache.GetRuntimeClass("Demo.Order", MetadataRuntimeType.Poco));
            // Kinds and names that were never added give null rather than an exception.
            Assert.Null(cache.GetRuntimeClass("Demo.Order", MetadataRuntimeType.Service));
            Assert.Null(cache.GetRuntimeClass("Demo.Missing", MetadataRuntimeType.Entity));

            // A second User Entity for the same name and folder is refused, unlike the override
            // across folders above.
            VALRELIOMetadataException ex = Assert.Throws<VALRELIOMetadataException>(
                () => cache.Add("Demo.Order", LoadFolder.User, typeof(long), MetadataRuntimeType.Entity, Dependency));
            Assert.Contains("000020", ex.Message);
        }

        [Fact]
        public void FileLoaderOutranksEmbeddedOneAndEqualRanksAreRefused()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "from file");
            MetadataRuntimeInfoDictionary cache = new MetadataRuntimeInfoDictionary();
            // The resource named "none" is not read here; only the rank of an embedded loader
            // matters.
            cache.Add("Demo.Order", LoadFolder.System, MetadataLoader.CreateResourceLoader(typeof(ClassLoaderRuleTests).Assembly, "none"), Dependency);
            cache.Add("Demo.Order", LoadFolder.System, MetadataLoader.CreateResourceLoader(file), Dependency);
            // A lower rank arriving later does not replace the file.
            cache.Add("Demo.Order", LoadFolder.System, MetadataLoader.CreateResourceLoader(typeof(ClassLoaderRuleTests).Assembly, "none"), Dependency);
            // With no folder given, GetStream returns the winning entry, so the text proves the
            // file loader was kept.
            using (StreamReader reader = new StreamReader(cache.GetStream("Demo.Order")))
            {
                Assert.Equal("from file", reader.ReadToEnd());
            }

            // Another file loader has the same rank as the one already kept in System, so it is
            // refused.
            VALRELIOMetadataException ex = Assert.Throws<VALRELIOMetadataException>(
                () => cache.Add("Demo.Order", LoadFolder.System, MetadataLoader.CreateResourceLoader(file), Dependency));
            Assert.Contains("000021", ex.Message);
            // Only System entries exist, so asking for the User folder finds nothing.
            Assert.Null(cache.GetStream("Demo.Order", LoadFolder.User));
        }
    }
}
