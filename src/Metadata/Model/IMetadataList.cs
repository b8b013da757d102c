namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 元数据集记
    /// </summary>
    interface IMetadataList : INotifierList, IOwnerAware
    {
        /// <summary>
        /// 修改项键值
        /// </summary>
        bool ChangeItemKey(IMetadataObject item, string newKey);
        /// <summary>
        /// 是否已经包含指定键的元数据
        /// </summary>
        bool ContainsKey(string key);
        /// <summary>
        /// 通过键返回元数据对象
        /// </summary>
        IMetadataObject this[string key] { get; }
    }
}
