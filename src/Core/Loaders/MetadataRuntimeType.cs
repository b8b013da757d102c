namespace VALRELIO.Runtime.Core.Loaders
{
    /// <summary>
    /// 元数据运行时类型
    /// </summary>
    public enum MetadataRuntimeType
    {
        /// <summary>
        /// 实体模型
        /// </summary>
        Entity,

        /// <summary>
        /// 接口模型
        /// </summary>
        Interface,

        /// <summary>
        /// 业务组件模型（业务）
        /// </summary>
        Service,

        /// <summary>
        /// Plain Object Clr Object(普通Clr对象),与业务模型无关
        /// </summary>
        Poco,

        /// <summary>
        /// 界面渲染控件
        /// </summary>
        UIController,

        /// <summary>
        /// 插件
        /// </summary>
        Plugin,

        /// <summary>
        /// 枚举
        /// </summary>
        Enumeration
    }
}
