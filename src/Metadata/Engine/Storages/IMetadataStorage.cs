/*
 * Declares a metadata storage that can be reloaded and that, by full name, reports whether an
 * object exists and returns its MetadataPair and MetadataStorageInfo.
 */
using VALRELIO.Runtime.Metadata.Engine.Serialization;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine.Storages
{
	/// <summary>
	/// 元数据存储
	/// </summary>
	public interface IMetadataStorage : IMetadataEngineAware
	{
		/// <summary>
		/// 重新载入
		/// </summary>
		void Reload();
		string[] GetFullNames();
		string[] GetFullNames(RootObjectType objectType);
		bool HasObject(string fullName);
		MetadataPair GetObjectPair(string fullName);
		MetadataStorageInfo GetStorageInfo(string metadataFullName);
		MetadataStorageInfo[] StorageInfo { get; }
	}
}
