using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.Metadata
{
	/// <summary>
	/// 元数据引擎启动监听器：启动时按本次类加载器找到的元数据刷新引擎。
	/// </summary>
	public class MetadataEngineStartupListener : AbstractRuntimeListener
	{
		public override void OnStart(RuntimeEventArgs e)
		{
			// The engine outlives a stop, so a later start reloads it from the new class loader.
			((RuntimeMetadataEngine)MetadataEngineFactory.Engine).Refresh();
		}
	}
}
