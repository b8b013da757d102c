namespace VALRELIO.Runtime.Metadata.Model
{
	/// <summary>
	/// 元数据查找器
	/// </summary>
	public delegate bool MetadataPredicate<T>(T property);
}
