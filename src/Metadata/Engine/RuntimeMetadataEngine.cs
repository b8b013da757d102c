/*
 * Runtime metadata engine over a composite container, never in design mode. Its constructor links
 * the container back to this engine and then refreshes it, while Refresh reloads only the base
 * RuntimeMetadataContainer.
 */
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Metadata.Engine.Containers;
using VALRELIO.Runtime.Metadata.Engine.Serialization;
using VALRELIO.Runtime.Metadata.Utils;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Engine.Storages;

namespace VALRELIO.Runtime.Metadata.Engine
{
	/// <summary>
	/// 元数据引擎实现
	/// </summary>
	internal class RuntimeMetadataEngine : AbstractMetadataEngine
	{
		private IMetadataContainer _container;
		private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<RuntimeMetadataEngine>();

		/// <summary>
		/// 
		/// </summary>
		/// <param name="container">全局元数据容器</param>
		public RuntimeMetadataEngine(CompositeMetadataContainer container)
		{
			this._container = container;
			container.Engine = this;
			Container.Refresh();
		}

		protected override IMetadataContainer Container
		{
			get
			{
				return this._container;
			}
		}

		public override bool DesignMode
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// 刷新元数据引擎，重新从存储介质中加载元数据对象
		/// </summary>
		public void Refresh()
		{
			RuntimeMetadataContainer container = GetRuntimeMetadataContainer();
			container.Refresh();
		}

		private RuntimeMetadataContainer GetRuntimeMetadataContainer()
		{
			CompositeMetadataContainer compositeContainer = this.Container as CompositeMetadataContainer;
			// With the factory's setup, the base container is the RuntimeMetadataContainer, so
			// Refresh clears its cache and reloads its storage; the dynamic container added beside
			// it is not refreshed here.
			RuntimeMetadataContainer container = compositeContainer.BaseContainer as RuntimeMetadataContainer;
			return container;
		}

	}
}
