using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Concurrent;
using VALRELIO.Runtime.Core;

namespace VALRELIO.Runtime.Core.Emit
{
	/// <summary>
	/// 抽象的动态类型实例化工厂基类。
	/// </summary>
    public abstract class DynamicObjectFactory
    {
        /// <summary>
        /// 类型对应的工厂方法对象的键值对。
        /// </summary>
        protected class Pair
        {
            /// <summary>
            /// 类型对应的动态类型工厂
            /// </summary>
            public IDynamicFactory Factory;
            /// <summary>
            /// 类型对应的动态类型
            /// </summary>
            public Type[] DynamicTypes;
        }

        /// <summary>
        /// Maps each key to its built factory; a key is added once and its entry is never replaced.
        /// </summary>
        IDictionary<object, Pair> _factories;

        /// <summary>
        /// 构造 <see cref="DynamicObjectFactory"/> 的新实例。
        /// </summary>
        public DynamicObjectFactory()
        {
            _factories = new ConcurrentDictionary<object, Pair>();
        }

        /// <summary>
        /// 返回构建工厂方法时必须传入的参数类型列表。
        /// </summary>
        protected abstract Type[] ArgumentTypes { get; }

        /// <summary>
        /// 返回当前用于生成动态类型的动态程序集生成器。
        /// </summary>
        protected abstract DynamicAssemblyGenerator Generator { get; }

        /// <summary>
        /// 保存动态工厂程序集，在生成、维护配置时调试使用。
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void SaveAssembly()
        {
        }

        /// <summary>
        /// 创建指定键相关联的对象实例。
        /// </summary>
        /// <param name="key">对象相关联的键名。</param>
        /// <param name="arguments">创建对象需要传递的构造函数参数。</param>
        /// <returns>创建完成的动态类型实例。</returns>
        protected object CreateObject(object key, object[] arguments)
        {
            // The factory is built on first use of a key; later calls reuse the cached one.
            Pair pair = GetPair(key);

            // The arguments must match ArgumentTypes in count and order, or the emitted cast,
            // unbox or index throws. A key without types has no factory and gives null.
            return pair.Factory == null ? null : pair.Factory.CreateInstance(arguments);
        }

        /// <summary>
        /// 返回指定类型的动态类型工厂和此工厂对象。
        /// </summary>
        protected Pair GetPair(object key)
        {
            Pair pair;
            // Double-checked lookup: the first read is unlocked, which the concurrent dictionary
            // allows, and the second read under the lock stops two threads from building and
            // adding the same key.
            if (!_factories.TryGetValue(key, out pair))
            {
                // The lock is on the type, so all factory instances share it and build one at a
                // time.
                lock (typeof(DynamicObjectFactory))
                {
                    if (!_factories.TryGetValue(key, out pair))
                    {
                        DynamicTypeGenerator typeGen = Generator.TypeGenerator;
                        Type[] types;
                        if (!typeGen.GetTypes(key, out types))
                        {
                            // When the generator yields no types the result has no factory and is
                            // not cached, so the next call asks the generator again.
                            return new Pair { Factory = null, DynamicTypes = types };
                        }
                        // Only the first type is instantiated by the factory; the whole array is
                        // kept in the pair.
                        Type dynamicType = types[0];
                        Type factoryType = typeGen.GetFactoryType(dynamicType, this.ArgumentTypes);

                        // The factory type has a parameterless constructor, since it is defined
                        // with none and derives from object.
                        IDynamicFactory factory = Activator.CreateInstance(factoryType) as IDynamicFactory;

                        pair = new Pair
                        {
                            Factory = factory,
                            DynamicTypes = types
                        };
                        _factories.Add(key, pair);
                    }
                }
            }
            return pair;
        }

    }
}
