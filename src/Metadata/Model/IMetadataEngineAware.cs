using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.Metadata.Model
{
	/// <summary>
	/// 元数据引擎对象
	/// </summary>
	public interface IMetadataEngineAware
	{
		/// <summary>
		/// 元数据引擎
		/// </summary>
		IMetadataEngine Engine { get; set; }
	}
}
