/*
 * Tests that start the runtime over a temporary application folder holding business assemblies and
 * metadata files, then query BusinessClassLoader and the metadata engine. StartBusinessApp builds
 * the folder, writes the metadata files and only then calls RuntimeManager.Start. Each test calls
 * it first and calls RuntimeManager.Stop in a finally block, so every test begins with its own
 * fresh start and leaves the runtime stopped even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Engine.Containers;
using VALRELIO.Runtime.Metadata.Engine.Storages;
using VALRELIO.Runtime.Metadata.Model;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    /// <summary>
    /// A real start on an application folder with business assemblies and metadata files.
    /// </summary>
    public class BusinessAppTests
    {
        private static string Metadata(string ns, string name, RootObjectType type, string version)
        {
            // Builds a minimal metadata document. For example, ("Demo", "Order",
            // RootObjectType.Entity, "user") gives
            // <metadata><_name>Order</_name><_namespace>Demo</_namespace><_sysVersion>user</_sysVersion><_objectType>Entity</_objectType></metadata>,
            // because the enum value is written by its name.
            return "<metadata><_name>" + name + "</_name><_namespace>" + ns + "</_namespace><_sysVersion>" + version
                + "</_sysVersion><_objectType>" + type + "</_objectType></metadata>";
        }

        private static void StartBusinessApp()
        {
            // The two sample assemblies go under Biz/Assembly/System, and metadata files go under
            // both System and User.
            string dir = TestApp.Create("");
            string system = Path.Combine(dir, "Biz", "Assembly", "System");
            string user = Path.Combine(dir, "Biz", "Assembly", "User");
            Directory.CreateDirectory(system);
            Directory.CreateDirectory(user);
            string samples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples");
            File.Copy(Path.Combine(samples, "Demo.biz.dll"), Path.Combine(system, "Demo.biz.dll"));
            File.Copy(Path.Combine(samples, "Demo.Meta.biz.dll"), Path.Combine(system, "Demo.Meta.biz.dll"));
            // Demo.Order is written twice, and the copies differ only in _sysVersion. The tests
            // can then tell from the text which folder's copy was served.
            File.WriteAllText(Path.Combine(system, "Demo.Order.metadata.entity"), Metadata("Demo", "Order", RootObjectType.Entity, "system"));
            File.WriteAllText(Path.Combine(user, "Demo.Order.metadata.entity"), Metadata("Demo", "Order", RootObjectType.Entity, "user"));
            // A lazily loaded type whose content names another object.
            File.WriteAllText(Path.Combine(user, "Demo.Wrong.metadata.page"), Metadata("Demo", "Other", RootObjectType.Page, "user"));
            RuntimeManager.Start();
        }

        /// <summary>
        /// Reading to the end also disposes the stream through the reader, so each metadata stream
        /// a test opens is closed once it has been read.
        /// </summary>
        private static string Read(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Compiled only when called, after the start has made Demo.biz resolvable from the folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CallOrderService()
        {
            return BusinessClassLoader.GetService<Demo.IOrderService>().Describe("7");
        }

        [Fact]
        public void ServesBusinessTypesAndMetadataStreams()
        {
            StartBusinessApp();
            try
            {
                // No Demo.Customer file is written by StartBusinessApp, yet these tests expect the
                // started runtime to serve it as a BizForm.
                Assert.Equal("order 7", CallOrderService());
                Assert.Equal("Demo.Order", BusinessClassLoader.GetEntityRuntimeType("Demo.Order").FullName);
                Assert.Equal("Demo.IOrderService", BusinessClassLoader.GetServiceInterfaceType("Demo.OrderService").FullName);
                // GetUIController gives an instance, hence the GetType call, whereas the entity
                // and interface lookups give types.
                Assert.Equal("Demo.OrderController", BusinessClassLoader.GetUIController("Demo.OrderController").GetType().FullName);
                // An unknown name gives null here, not an exception.
                Assert.Null(BusinessClassLoader.GetEntityRuntimeType("Demo.Missing"));

                // With no folder given, the User copy is served. Asking with LoadFolder.System
                // gives the System copy.
                Assert.Contains("<_sysVersion>user<", Read(BusinessClassLoader.GetMetadataStream("Demo.Order")));
                Assert.Contains("<_sysVersion>system<", Read(BusinessClassLoader.GetMetadataStream("Demo.Order", LoadFolder.System)));
                Assert.Contains("<_name>Customer<", Read(BusinessClassLoader.GetMetadataStream("Demo.Customer")));
            }
            finally
            {
                RuntimeManager.Stop();
            }
            // Once the runtime has stopped, the same lookup that served Demo.Order gives null.
            Assert.Null(BusinessClassLoader.GetMetadataStream("Demo.Order"));
        }

        [Fact]
        public void EngineServesTheLoadedMetadata()
        {
            StartBusinessApp();
            try
            {
                IMetadataEngine2 engine = (IMetadataEngine2)MetadataEngineFactory.Engine;
                // The names are sorted before comparing, so the order the engine returns them in
                // does not matter. Demo.Wrong is listed by its file name even though its content
                // names Demo.Other.
                Assert.Equal(new[] { "Demo.Customer", "Demo.Order", "Demo.Wrong" }, engine.GetFullNames().OrderBy(n => n));
                Assert.Equal(new[] { "Demo.Customer" }, engine.GetFullNames(RootObjectType.BizForm));
                // The lookup is made in lower case and still finds Demo.Order.
                Assert.True(engine.HasObject("demo.order"));

                RootMetadataObject order = engine.GetObject<RootMetadataObject>("Demo.Order");
                // The User copy wins in the engine too, as it does for the default metadata
                // stream.
                Assert.Equal("user", order.SysVersion);
                Assert.Same(engine, order.Engine);
                // The object from TryGetObject is the same instance GetObject returned, not an
                // equal copy.
                Assert.Same(order, engine.TryGetObject<RootMetadataObject>("Demo.Order"));
                Assert.Equal("Customer", engine.TryGetObject("Demo.Customer").Name);
                Assert.Equal("user", engine.TryGetObjectDocument("Demo.Order").SelectSingleNode("/metadata/_sysVersion").InnerText);

                int visited = 0;
                // Only one entity is loaded, so this count shows at least that the type filter
                // keeps Demo.Customer, a BizForm, out.
                engine.VisitObjects((IRootMetadataObject obj, ref bool cancel) => { visited++; cancel = true; }, RootObjectType.Entity);
                Assert.Equal(1, visited);

                // A visitor that stops in the first child container is not called by the next one.
                CompositeMetadataContainer twice = new CompositeMetadataContainer("first", new RuntimeMetadataContainer(new RuntimeMetadataStorage()), false);
                twice.AddContainer("second", new RuntimeMetadataContainer(new RuntimeMetadataStorage()));
                twice.Refresh();
                visited = 0;
                twice.VisitObjects((IRootMetadataObject obj, ref bool cancel) => { visited++; cancel = true; }, RootObjectType.Entity);
                Assert.Equal(1, visited);

                Assert.Null(engine.TryGetObject("Demo.Missing"));
                // A missing name gives null from TryGetObject but an exception from GetObject,
                // with METADATA_NOT_EXIST in its message.
                VALRELIOMetadataException missing = Assert.Throws<VALRELIOMetadataException>(() => engine.GetObject("Demo.Missing"));
                Assert.Contains("METADATA_NOT_EXIST", missing.Message);
                // The exception type is left open; the test only requires the message to name the
                // object whose file holds the wrong content.
                Exception wrong = Assert.ThrowsAny<Exception>(() => engine.GetObject("Demo.Wrong"));
                Assert.Contains("Demo.Wrong", wrong.Message);
            }
            finally
            {
                RuntimeManager.Stop();
            }
        }
    }
}
