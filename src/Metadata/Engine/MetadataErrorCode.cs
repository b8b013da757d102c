namespace VALRELIO.Runtime.Metadata.Engine
{
    /// <summary>
    /// 元数据引擎错误码
    /// </summary>
    public static class MetadataErrorCode
    {
        /// <summary>
        /// 未找到元数据块
        /// </summary>
        public const string METADATA_IS_NULL = "000001$METADATA_IS_NULL";

        /// <summary>
        ///表关系有关联方使用了多语言表
        /// </summary>
        public const string JOIN_CONDITION_NOT_SUPPORT_MULTILINGUAL = "000002$JOIN_CONDITION_NOT_SUPPORT_MULTILINGUAL";

        /// <summary>
        /// 不支持的延迟调用
        /// </summary>
        public const string LAZYLOAD_VISIT_UNSUPPORT = "000003$LAZYLOAD_VISIT_UNSUPPORT";

        /// <summary>
        /// 反序列化元数据文件失败
        /// </summary>
        public const string DESERIALIZE_METADATA_FAILURE = "000004$DESERIALIZE_METADATA_FAILURE";

        /// <summary>
        /// 请求的元数据不存在
        /// </summary>
        public const string METADATA_NOT_EXIST = "000005$METADATA_NOT_EXIST";

        /// <summary>
        /// 非根元数据
        /// </summary>
        public const string OBJECT_IS_NOT_ROOT_METADATA = "000006$OBJECT_IS_NOT_ROOT_METADATA";

        /// <summary>
        /// 序列化元数据文件失败
        /// </summary>
        public const string SERIALIZE_METADATA_FAILURE = "000007$SERIALIZE_METADATA_FAILURE";

        /// <summary>
        /// 元数据类型错误
        /// </summary>
        public const string METADATA_TYPE_ERROR = "000008$METADATA_TYPE_ERROR";

        /// <summary>
        /// 载入元数据文件失败
        /// </summary>
        public const string LOAD_METADATA_FAILURE = "000009$LOAD_METADATA_FAILURE";

        /// <summary>
        /// 无法打开元数据文件
        /// </summary>
        public const string CAN_NOT_OPEN_METADATA_FILE = "000010$CAN_NOT_OPEN_METADATA_FILE";

        /// <summary>
        /// 元数据实体属性重名
        /// </summary>
        public const string DUPLICATE_PROPERTY_NAME = "000011$DUPLICATE_PROPERTY_NAME";

        /// <summary>
        /// 无法根据属性ID查找属性
        /// </summary>
        public const string CAN_NOT_FIND_PROPERTY = "000012$CAN_NOT_FIND_PROPERTY";

        /// <summary>
        /// 元数据引擎未开启
        /// </summary>
        public const string ENGINE_EXCEPTION = "000013$ENGINE_IS_NOT_INITIALIZED";

        /// <summary>
        /// 无法找到实体的主键
        /// </summary>
        public const string ENTITY_NOT_EXIST_KEY = "000014$ENTITY_NOT_EXIST_KEY";

        /// <summary>
        /// 元数据指定的表不存在
        /// </summary>
        public const string METADATA_TABLE_IS_NULL = "000014$METADATA_TABLE_IS_NULL";

        /// <summary>
        /// 无法根据数据类型查找相关属性
        /// </summary>
        public const string CAN_NOT_FIND_PROPERTY_BY_EXTEND_DATA = "000015$CAN_NOT_FIND_PROPERTY_BY_EXTEND_DATA";

        /// <summary>
        /// 发布动态组件时失败
        /// </summary>
        public const string FAILURE_PUBLISH_DYNAMICBIZCIOMONENT = "000016$FAILURE_PUBLISH_DYNAMICBIZCIOMONENT";

        /// <summary>
        /// 删除动态组件时失败
        /// </summary>
        public const string FAILURE_REMOVE_DYNAMICBIZCIOMONENT = "000017$FAILURE_REMOVE_DYNAMICBIZCIOMONENT";

        /// <summary>
        /// 找不到动态组件
        /// </summary>
        public const string NOT_FOUND_DYNAMICBIZCIOMONENT = "000018$NOT_FOUND_DYNAMICBIZCIOMONENT";

        /// <summary>
        /// 指定类型的运行时的类型重复（类型，已存在类型，将要添加类型）
        /// </summary>
        public const string METADATA_RUNTIME_TYPE_DUPLICATE = "000020";

        /// <summary>
        /// 元数据加载器重复
        /// </summary>
        public const string METADATA_LOADER_DUPLICATE = "000021";

    }
}
