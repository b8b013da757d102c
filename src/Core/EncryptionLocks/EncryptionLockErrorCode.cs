namespace VALRELIO.Runtime.Core.EncryptionLocks
{
    /// <summary>
    /// 加密锁错误码
    /// </summary>
    public static class EncryptionLockErrorCode
    {
        /// <summary>
        /// 未找到模块
        /// </summary>
        public const string MODULE_NOT_FOUND = "000001"; 
    }
}
