/*
 * One index entry linking a metadata full name and type to a storage location.
 */
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine.Storages
{
	/// <summary>
	/// 元数据索引条目
	/// </summary>
	public class MetadataStorageInfo
	{
		public string MetadataFullName { get; set; }

		public RootObjectType MetadataType { get; set; }

		public string StorageURL { get; set; }

		/// <summary>
		/// A single shared instance with every property left unset.
		/// </summary>
		public static readonly MetadataStorageInfo Empty = new MetadataStorageInfo();
	}
}
