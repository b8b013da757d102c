namespace VALRELIO.Runtime.Metadata.Model
{
	/// <summary>
	/// 根元数据对象。
	/// 作为数据存储一个节点的元数据对象。
	/// </summary>
	public interface IRootMetadataObject : IMetadataObject
	{
		/// <summary>
		/// 命名空间
		/// </summary>
		string Namespace { get; set; }
		/// <summary>
		/// 系统生成的版本信息。
		/// 不允许进行手工编辑。
		/// </summary>
		string SysVersion { get; set; }
		/// <summary>
		/// 元数据对象类型
		/// </summary>
		RootObjectType ObjectType { get; }
		/// <summary>
		/// 完整名称
		/// 由命名空间和名称组合
		/// </summary>
		string FullName { get; }
		/// <summary>
		/// 开发模式
		/// </summary>
		bool DesignMode { get; }
	}
}
