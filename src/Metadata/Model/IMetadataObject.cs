namespace VALRELIO.Runtime.Metadata.Model
{
	/// <summary>
	/// 元数据对象
	/// </summary>
	public interface IMetadataObject : IOwnerAware, IInheritSupport
	{
		/// <summary>
		/// 名称
		/// </summary>
		string Name { get; set; }
		/// <summary>
		/// 别名
		/// </summary>
		IMultilingualField Alias { get; set; }
		/// <summary>
		/// 描述
		/// </summary>
		IMultilingualField Description { get; set; }
		/// <summary>
		/// 用户自定义
		/// </summary>
		bool IsUserDefine { get; set; }
		/// <summary>
		/// 扩展数据列表
		/// </summary>
		IExtendDataList ExtData { get; }

		/// <summary>
		/// 当加载元数据后
		/// </summary>
		void AfterLoad();
	}
}
