namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 运行时环境错误码
    /// </summary>
    public static class RuntimeErrorCode
    {
        /// <summary>
        /// 运行时监听器配置读取失败
        /// </summary>
        public const string RUNTIME_LISTENER_CONFIG_PARSE_FAILURE = "000001$RUNTIME_LISTENER_CONFIG_PARSE_FAILURE";

        /// <summary>
        /// 禁止重复启动同一个runtime实例
        /// </summary>
        public const string REPEAT_START_RUNTIME = "000002$REPEAT_START_RUNTIME";

        /// <summary>
        /// 启动runtime实例失败
        /// </summary>
        public const string START_RUNTIME_FAILURE = "000003$START_RUNTIME_FAILURE";

        /// <summary>
        /// 未知的runtime异常
        /// </summary>
        public const string UNKNOWN_RUNTIME_ERROR = "000004$UNKNOWN_RUNTIME_ERROR";

        /// <summary>
        /// 创建runtime监听器失败
        /// </summary>
        public const string CREATE_RUNTIME_LISTENER_FAILURE = "000005$CREATE_RUNTIME_LISTENER_FAILURE";

        /// <summary>
        /// 无效的业务模块名称
        /// </summary>
        public const string INVALID_BUSINESS_MODULE_NAME = "000006$INVALID_BUSINESS_MODULE_NAME";

        /// <summary>
        /// 无效的元数据名称
        /// </summary>
        public const string INVALID_METADATA_NAME = "000007$INVALID_METADATA_NAME";

        #region 定时任务相关

        /// <summary>
        /// 任务定义名称重复
        /// </summary>
        public const string TASK_TEMPLATE_NAME_DUPLICATE = "00008";

        /// <summary>
        /// 修改定时任务定义时，定时任务的状态不为停止状态
        /// </summary>
        public const string HAS_ACTIVE_TASK_INFO_REFERENCE = "000009";

        /// <summary>
        /// 定时任务模版不存在
        /// </summary>
        public const string NOT_FOUND_TASK_TEMPLATE = "000010";

        /// <summary>
        /// 任务模板别名不能为空
        /// </summary>
        public const string TASK_TEMPLATE_ALIAS_IS_NULL = "000011";

        /// <summary>
        /// 任务模板名称不能为空
        /// </summary>
        public const string TASK_TEMPLATE_NAME_IS_NULL = "000012";

        /// <summary>
        /// 单次定时任务的开始时间必须大于当前时间
        /// </summary>
        public const string ONCE_TASK_START_TIME_MUST_AFTER_NOW = "000013";
        #endregion

        /// <summary>
        /// 不允许在业务层以外开启事务
        /// </summary>
        public const string NOT_ALLOW_TRANSACTION_EXCEPT_BIZ_SERVICE = "000014";

        #region 事务相关

        /// <summary>
        /// 事务回滚失败
        /// </summary>
        public const string ROLLBACK_TX_TRANSACTION_FAILURE = "000101$ROLLBACK_TX_TRANSACTION_FAILURE";

        /// <summary>
        /// 事务提交失败
        /// </summary>
        public const string COMMIT_TX_TRANSACTION_FAILURE = "000102$COMMIT_TX_TRANSACTION_FAILURE";
        #endregion

        /// <summary>
        /// 初始化RSA算法时出错
        /// </summary>
        public const string INITIALIZE_RSA_CRYPTO_ERROR = "000103";
    }
}
