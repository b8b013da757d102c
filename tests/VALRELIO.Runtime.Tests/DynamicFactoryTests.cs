// Calls to the [Conditional("DEBUG")] SaveAssembly are kept only where DEBUG is defined.
#define DEBUG
using System;
using System.IO;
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
        /// <summary>
        /// The only instance, since the constructor below is private, so every ProductFactory
        /// shares one generator and the test expects the saved assembly file to be named after the
        /// name passed here.
        /// </summary>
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

            /// <summary>
            /// Only a Type key yields types: typeof(Product) gives a one-element array and true,
            /// while a string such as "no type" gives null and false, which the test expects to
            /// leave FactoryOf returning null.
            /// </summary>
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
            // Order must match Product's constructor (string, int), so Create(typeof(Product),
            // "pen", 3) passes "pen" as the name and 3 as the quantity.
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

        /// <summary>
        /// Exposes the factory paired with a key so the test can check that two lookups of one key
        /// return the same object.
        /// </summary>
        public IDynamicFactory FactoryOf(object key)
        {
            return GetPair(key).Factory;
        }
    }

    /// <summary>
    /// A caller's generator that emits with the generator's IL helpers.
    /// </summary>
    public abstract class DefaultValueGenerator : DynamicTypeGenerator
    {
        /// <summary>
        /// Private, so the class cannot be created or derived from elsewhere; it serves only to
        /// reach the inherited IL helper from the static Default.
        /// </summary>
        private DefaultValueGenerator()
            : base(null, null)
        {
        }

        public static T Default<T>()
        {
            // A parameterless method returning T, built so the helper's IL can be run directly
            // without a generated type.
            DynamicMethod method = new DynamicMethod("Default", typeof(T), Type.EmptyTypes);
            ILGenerator gen = method.GetILGenerator();
            // The helper gets a local of type T, and whatever value it leaves on the stack is what
            // Ret returns.
            GetTypeDefaultValue(gen, typeof(T), gen.DeclareLocal(typeof(T)));
            gen.Emit(OpCodes.Ret);
            // Compiles to Func<T> and calls it at once, so Default<DateTime>() should equal
            // default(DateTime).
            return ((Func<T>)method.CreateDelegate(typeof(Func<T>)))();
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

            // A DEBUG caller writes the generated assembly to disk.
            ProductAssemblyGenerator.Instance.SaveAssembly();
            Assert.True(File.Exists("VALRELIO.Runtime.Tests.Dynamic.dll"));
            // Removed so a later run cannot pass on a file left by an earlier one.
            File.Delete("VALRELIO.Runtime.Tests.Dynamic.dll");

            // The default value of a struct is pushed once.
            Assert.Equal(default(DateTime), DefaultValueGenerator.Default<DateTime>());
        }
    }
}
