namespace VALRELIO.Runtime.Metadata.Model
{
	/// <summary>
	/// 对象的从属关系
	/// </summary>
	public interface IOwnerAware
	{
		/// <summary>
		/// 所有者
		/// </summary>
		IOwnerAware Owner { get; set; }
		/// <summary>
		/// 所有者的属性名
		/// </summary>
		string MemberName { get; set; }
		/// <summary>
		/// 对象路径
		/// </summary>
		string ObjectPath { get; }
	}
}
