/*
 * Subclass of RuntimeMetadataContainer that only passes the given storage to its base constructor.
 */
using VALRELIO.Runtime.Metadata.Engine.Containers;
using VALRELIO.Runtime.Metadata.Engine.Storages;

namespace VALRELIO.Runtime.Metadata.Engine.DynamicBizComponent
{
	/// <summary>
	/// 动态业务组件的元数据容器，行为与运行时容器相同，只是使用给定的存储。
	/// </summary>
	internal class DynamicMetadataContainer : RuntimeMetadataContainer
	{
		public DynamicMetadataContainer(IMetadataStorage storage)
			: base(storage)
		{
		}
	}
}
