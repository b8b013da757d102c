/*
 * Hands out the process-wide metadata engine, or one engine per thread-local storage table when
 * RuntimeResolver is in thread-local mode. CreateMetadataEngine builds a
 * CompositeMetadataContainer whose base is a RuntimeMetadataContainer over RuntimeMetadataStorage.
 * It adds a dynamic storage and container resolved by type name at run time, then wraps the whole
 * in a RuntimeMetadataEngine. In static mode the Engine getter calls Init, which creates the
 * shared engine once under syncObj.
 */
using System;
using System.Collections;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Metadata.Engine.Storages;
using VALRELIO.Runtime.Metadata.Engine.Containers;
namespace VALRELIO.Runtime.Metadata.Engine
{
	/// <summary>
	/// 获取元数据引擎对象的工厂类
	/// </summary>
	public class MetadataEngineFactory
	{
		/// <summary>
		/// 静态实例
		/// </summary>
		private static IMetadataEngine _engine = null;
		private static Object syncObj = new Object();

		/// <summary>
		/// 日志
		/// </summary>
		private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<MetadataEngineFactory>();

		/// <summary>
		/// 用于标志文件格式的".metadata."后缀
		/// </summary>
		internal const string METADATASTR = ".metadata.";
		
		/// <summary>
		/// 存储在ManifestItems中的资源类别类型
		/// </summary>
		internal const string RESOURCETYPE_METADATA = "Metadata";
		/// <summary>
		/// 初始化工厂
		/// </summary>
		public static void Init()
		{
			// Double-checked: the unlocked test skips the lock once the engine exists, and the
			// test inside the lock stops two threads that both saw null from creating two engines.
			if (_engine == null) {
				lock (syncObj) {
					if (_engine == null)
					{
						_engine = CreateMetadataEngine();
					}
				}
			}
		}

		private static AbstractMetadataEngine CreateMetadataEngine()
		{
			IMetadataStorage runtimeStorage = new RuntimeMetadataStorage();
			CompositeMetadataContainer compositeContainer = new CompositeMetadataContainer(
				typeof(RuntimeMetadataContainer).FullName,
				new RuntimeMetadataContainer(runtimeStorage),
				true);

			// Both types are looked up by assembly-qualified name. If either is not found,
			// Type.GetType returns null and Activator.CreateInstance throws ArgumentNullException,
			// so no engine is created.
			Type storageType = Type.GetType("VALRELIO.Runtime.Metadata.Engine.DynamicBizComponent.DynamicMetadataStorage,VALRELIO.Runtime.Metadata");
			Type containerType = Type.GetType("VALRELIO.Runtime.Metadata.Engine.DynamicBizComponent.DynamicMetadataContainer,VALRELIO.Runtime.Metadata");
			IMetadataStorage dynamicStorage = (IMetadataStorage) Activator.CreateInstance(storageType);
			// The dynamic container's constructor receives the dynamic storage as its single
			// argument.
			IMetadataContainer dynamicContainer = (IMetadataContainer) Activator.CreateInstance(containerType, dynamicStorage);
			compositeContainer.AddContainer(containerType.FullName, dynamicContainer);

			logger.WriteSystemLog(LogLevel.INFO, "使用FullLoad加载元数据");
			return new RuntimeMetadataEngine(compositeContainer);
		}

		/// <summary>
		/// 获取默认的元数据引擎对象
		/// </summary>
		public static IMetadataEngine Engine
		{
			get
			{
				IMetadataEngine engine = null;

				if (RuntimeResolver.ThreadLocalMode)
				{
					// The getter and setter must build this same key, or an engine stored by the
					// setter would not be found by the getter.
					string key = typeof(MetadataEngineFactory).FullName + "._threadStaticInstance";
					Hashtable tableList = RuntimeResolver.ThreadLocalStorage;
					if (tableList[key] != null)
					{
						engine = (IMetadataEngine)tableList[key];
					}
					else
					{
						// Built directly rather than through Init, so in this mode the static
						// _engine is neither used nor created.
						engine = CreateMetadataEngine();
						tableList[key] = engine;
					}
				}
				else
				{
					// 静态模式
					
					// 初始化引擎
					Init();
					engine = _engine;
				}

				return engine;
			}

			internal set
			{
				// 用于替换线程级存储
				if (RuntimeResolver.ThreadLocalMode)
				{
					string key = typeof(MetadataEngineFactory).FullName + "._threadStaticInstance";
					Hashtable tableList = RuntimeResolver.ThreadLocalStorage;
					tableList[key] = value;
				}
				else {
					// The shared static engine cannot be replaced.
					throw new NotSupportedException();
				}
			}
		}
	}
}
