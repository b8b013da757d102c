/*
 * Type helpers: resolving and building "full type name, assembly name" strings, scanning an
 * assembly for types marked with an attribute, and a lazily created per-thread Hashtable used when
 * ThreadLocalMode is on.
 */
using System;
using System.Collections;
using System.Reflection;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 运行期类型解析，以及线程级存储模式。
    /// </summary>
    public class RuntimeResolver
    {
        /// <summary>
        /// 对带有特性 T 的类型执行的操作
        /// </summary>
        public delegate void IfDefinedAttributeThenDoAction<T>(Type type, T attribute) where T : Attribute;

        /// <summary>
        /// ThreadStatic, so each thread gets its own table; the lazy getter below creates it on
        /// first use per thread.
        /// </summary>
        [ThreadStatic]
        private static Hashtable _threadLocalStorage;

        /// <summary>
        /// 为 true 时，运行时的各个单例保存在每个线程自己的 ThreadLocalStorage 中。
        /// </summary>
        public static bool ThreadLocalMode { get; set; }

        /// <summary>
        /// 当前线程的存储
        /// </summary>
        public static Hashtable ThreadLocalStorage
        {
            get
            {
                if (_threadLocalStorage == null)
                {
                    _threadLocalStorage = new Hashtable();
                }
                return _threadLocalStorage;
            }
        }

        /// <summary>
        /// 解析 "类型全名, 程序集名" 形式的类型名称。
        /// </summary>
        public static Type ResolveRuntimeType(string typeName, bool throwOnError)
        {
            // With throwOnError false, an unknown type gives null. A name without an assembly part
            // is looked up only in the calling assembly and mscorlib.
            return Type.GetType(typeName, throwOnError);
        }

        /// <summary>
        /// 返回 "类型全名, 程序集名"，ResolveRuntimeType 可以解析它。
        /// </summary>
        public static string CreateQualifiedName(Type type)
        {
            // Only the simple assembly name is used, without version, culture or key, e.g.
            // "VALRELIO.Runtime.Examples.Host.PrintingListener, Host".
            return Assembly.CreateQualifiedName(type.Assembly.GetName().Name, type.FullName);
        }

        public static void ThrowTypeLoadError(Exception ex)
        {
            // Always throws, keeping the original message and the exception as the inner
            // exception.
            throw new TypeLoadException(ex.Message, ex);
        }

        /// <summary>
        /// 对程序集中每个带有特性 T 的类型调用 action。
        /// </summary>
        public static void ResolveRuntimeTypes<T>(Assembly assembly, IfDefinedAttributeThenDoAction<T> action) where T : Attribute
        {
            // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot be
            // loaded, and then no action runs.
            foreach (Type type in assembly.GetTypes())
            {
                // Inherit is false, so attributes declared on base classes are not found. A type
                // carrying more than one T makes this call throw.
                T attribute = (T)Attribute.GetCustomAttribute(type, typeof(T), false);
                if (attribute != null)
                {
                    action(type, attribute);
                }
            }
        }
    }
}
