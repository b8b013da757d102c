using VALRELIO.Runtime.Metadata.Model;
namespace VALRELIO.Runtime.Metadata.Engine
{
    /// <summary>
    /// 元数据访问操作
    /// </summary>
    /// <param name="rootObject">访问对象</param>
    /// <param name="cancel">是否取消访问</param>
    public delegate void MetadataVisitAction(IRootMetadataObject rootObject, ref bool cancel);
}
