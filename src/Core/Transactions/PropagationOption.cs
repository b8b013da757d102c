namespace VALRELIO.Runtime.Core.Transactions
{
    /// <summary>
    /// 事务传播选项
    /// </summary>
    public enum PropagationOption
    {
        /// <summary>
        /// 如果在事务之中，则参与已有的事务，否则以非事务方式执行
        /// </summary>
        Supports,
        /// <summary>
        /// 如果在事务之中，则参与已有的事务，否则开启一个新事务
        /// </summary>
        Required,
        /// <summary>
        /// 总是开启新的物理事务，如果当前存在事务，则核心事务挂起
        /// </summary>
        RequiresNew,
        /// <summary>
        /// 总是以非事务方式执行，如果存在活动的事务，则挂起该事务
        /// </summary>
        NotSupported,
        /// <summary>
        /// 如果存在活动的事务，则在该事务的子事务中执行，不存在活动事务则类似Required传播事务
        /// </summary>
        Nested
    }
}
