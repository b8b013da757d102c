namespace VALRELIO.Runtime.Metadata.Model
{
	/// <summary>
	/// 集合感知
	/// </summary>
	public interface IListAware
	{
		/// <summary>
		/// 增加到集合
		/// </summary>
		void OnAdded(INotifierList list);
		/// <summary>
		/// 从集合中移除
		/// </summary>
		void OnRemoved(INotifierList list);
	}
}
