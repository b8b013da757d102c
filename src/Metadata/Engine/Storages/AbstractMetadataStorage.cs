/*
 * Base for metadata storages whose default members describe an empty store, with no names, no
 * objects, empty storage info and a Reload that does nothing. Subclasses override these and
 * InnerGetObjectPair, while the public GetObjectPair stays here and wraps each load in begin and
 * end trace logging.
 */
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Metadata.Engine.Serialization;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine.Storages
{
	/// <summary>
	/// 元数据存储的抽象基类。
	/// <remarks>
	/// <para>在本类中，实现了 <see cref="IMetadataStorage.GetObjectPair"/> 方法。</para>
	/// </remarks>
	/// </summary>
	public abstract class AbstractMetadataStorage : IMetadataStorage, IMetadataEngineAware
	{
		#region ===== <<Static Fields>> =====

		private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<AbstractMetadataStorage>();
		/// <summary>
		/// One shared zero-length array, returned by both GetFullNames defaults.
		/// </summary>
		private static readonly string[] EmptyStringArray = new string[] { };
		
		#endregion

		#region Constructors

		protected AbstractMetadataStorage()
		{
		}
		#endregion

		#region IMetadataStorage Members

		public IMetadataEngine Engine { get; set; }

		public virtual void Reload()
		{
			// do nothing
		}

		/// <returns></returns>
		public virtual string[] GetFullNames()
		{
			return EmptyStringArray;
		}

		/// <param name="objectType"></param>
		/// <returns></returns>
		public virtual string[] GetFullNames(RootObjectType objectType)
		{
			return EmptyStringArray;
		}

		/// <param name="fullName"></param>
		/// <returns></returns>
		public virtual bool HasObject(string fullName)
		{
			return false;
		}

		/// <summary>
		/// 从具体的实现中加载元数据。
		/// </summary>
		/// <param name="fullName"></param>
		/// <returns></returns>
		protected virtual MetadataPair InnerGetObjectPair(string fullName)
		{
			return null;
		}

		public MetadataPair GetObjectPair(string fullName)
		{
			// The value returned here is passed to EndWriteTraceLog in the finally block, so the
			// end entry is written even when InnerGetObjectPair throws.
			long startTime = logger.BeginWriteTraceLog(LogLevel.TRACE, delegate(FormatMessageHandler p){
				p("开始从持久化设备中加载元数据: {0}", fullName);
			});
			try {
				return this.InnerGetObjectPair(fullName);
			} finally {
				logger.EndWriteTraceLog(startTime, LogLevel.TRACE, delegate(FormatMessageHandler p){
					p("完成从持久化设备中加载元数据: {0}", fullName);
				});
			}
		}

		/// <summary>
		/// 获取指定元数据的存储信息
		/// </summary>
		/// <param name="metadataFullName"></param>
		/// <returns></returns>
		public virtual MetadataStorageInfo GetStorageInfo(string metadataFullName)
		{
			// Returns the shared Empty instance, whose properties are all unset.
			return MetadataStorageInfo.Empty;
		}

		public virtual MetadataStorageInfo[] StorageInfo
		{
			get
			{
				// A new empty array on each read.
				return new MetadataStorageInfo[0];
			}
		}

		#endregion
	}
}
