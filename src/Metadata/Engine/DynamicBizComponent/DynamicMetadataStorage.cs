using VALRELIO.Runtime.Metadata.Engine.Storages;

namespace VALRELIO.Runtime.Metadata.Engine.DynamicBizComponent
{
	/// <summary>
	/// 动态业务组件的元数据存储。这里没有发布动态组件的代码，所以它不含元数据。
	/// </summary>
	internal class DynamicMetadataStorage : AbstractMetadataStorage
	{
	}
}
