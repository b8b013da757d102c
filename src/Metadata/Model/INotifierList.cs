namespace VALRELIO.Runtime.Metadata.Model
{
	/// <summary>
	/// 通知集合：向其中的 <see cref="IListAware"/> 项通知加入和移除
	/// </summary>
	public interface INotifierList
	{
	}
}
