namespace VALRELIO.Runtime.Metadata.Model
{
	/// <summary>
	/// 支持继承
	/// </summary>
	public interface IInheritSupport
	{
		/// <summary>
		/// Shared by metadata objects and extension items, so both carry the same inheritance flag.
		/// </summary>
		bool IsInherited { get; set; }
	}
}
