/*
 * Declares key/value extension data: items that carry an inheritance flag, and an owned,
 * change-notifying list of them read and written by key.
 */
namespace VALRELIO.Runtime.Metadata.Model
{
	/// <summary>
	/// 扩展模型项
	/// </summary>
	public interface IExtendDataItem : IInheritSupport
	{
		string Key { get; set; }
		string Value { get; set; }
	}

	/// <summary>
	/// 扩展项列表
	/// </summary>
	public interface IExtendDataList : INotifierList, IOwnerAware
	{
		void RemoveByKey(string key);
		string GetValue(string key);
		void SetValue(string key, string value);
		void Assign(IExtendDataList list);
		bool ChangeItemKey(IExtendDataItem item, string newKey);
		/// <summary>
		/// One overload matches a key with a given value, the other matches the key alone.
		/// </summary>
		bool HasExtendData(string key, string value);
		bool HasExtendData(string key);
		bool GetBoolean(string key, bool defaultValue = false);
	}
}
