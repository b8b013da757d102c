/*
 * Ambient transaction scope built on Spring.NET transaction managers. Constructing one pushes it
 * onto a per-thread stack and, unless told not to, obtains a transaction from a manager, by
 * default a freshly built TxScope manager. Complete commits unless the status was marked
 * rollback-only. Dispose pops the scope and rolls back whatever status is still incomplete, so a
 * using block that skips Complete ends in a rollback. Scopes on one thread must be disposed in
 * reverse creation order. WriteLog is an empty hook that subclasses can override to receive the
 * logging callbacks.
 */
using System;
using System.Data;

using Spring.Transaction;
using Spring.Transaction.Support;

using VALRELIO.Runtime.Common.Logging;

using System.Reflection;

namespace VALRELIO.Runtime.Core.Transactions
{

    public class DefaultTransactionScope : IDisposable
    {
        private static IGTPLog logger = VALRELIOLogManager.GetLogger<DefaultTransactionScope>();

        /// <summary>
        /// Per-thread state: the innermost open scope and the nesting depth, which start at null
        /// and 0 on every thread.
        /// </summary>
        [ThreadStatic]
        private static DefaultTransactionScope _current;
        [ThreadStatic]
        private static int _recursiveLevel;

        /// <summary>
        /// Enclosing scope, restored as Current when this one is disposed.
        /// </summary>
        private DefaultTransactionScope _preScope;
        /// <summary>
        /// Depth of this scope when it was created. Dispose compares it with the thread's current
        /// depth to enforce last-in-first-out exit.
        /// </summary>
        private int _currentLevel;
        private bool _disposed;
        private Guid _identity;
        /// <summary>
        /// 平台事务管理器
        /// </summary>
        private IPlatformTransactionManager _manager;
        /// <summary>
        /// 平台事务状态
        /// </summary>
        private ITransactionStatus _status;

        private long _groupId;

        protected bool IsDisposed
        {
            get { return _disposed; }
        }

        protected Guid Identity
        {
            get { return _identity; }
        }

        protected ITransactionStatus Status
        {
            get { return _status; }
        }

        #region ctors
        #region 高层API

        /// <summary>
        /// Passes a null definition with noTransOnNull false, so a transaction with the configured
        /// default propagation, isolation and timeout is started.
        /// </summary>
        public DefaultTransactionScope()
            : this(null, false)
        {
        }

        public DefaultTransactionScope(ITransactionDefinition definition)
            : this(definition, false)
        {
        }

        /// <summary>
        /// These overloads always build a definition, so a transaction is still requested even
        /// though noTransOnNull is true.
        /// </summary>
        public DefaultTransactionScope(PropagationOption option)
            : this(CreateTransactionDefinition(option, VALRELIOTransactionManager.DefaultIsolationLevel, null), true)
        {
        }

        public DefaultTransactionScope(PropagationOption option, IsolationLevel isolation)
            : this(CreateTransactionDefinition(option, isolation, null), true)
        {
        }

        /// <summary>
        /// Same as the overloads above, but with a caller-supplied manager and transaction name. A
        /// null manager falls back to a new default manager in InitializeTransaction.
        /// </summary>
        public DefaultTransactionScope(IPlatformTransactionManager mgr, PropagationOption option, string transactionName)
            : this(mgr, CreateTransactionDefinition(option, VALRELIOTransactionManager.DefaultIsolationLevel, transactionName), true)
        {
        }
        #endregion

        #region base
        /// <summary>
        /// 不允许为空，会创建默认的ITransactionDefinition
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="noTransOnNull">是否不需要开启事务上下文</param>
        protected DefaultTransactionScope(ITransactionDefinition definition, bool noTransOnNull)
            : this(null, definition, noTransOnNull)
        {
        }

        private DefaultTransactionScope(IPlatformTransactionManager mgr, ITransactionDefinition definition, bool noTransOnNull)
        {
            // The scope is pushed before the transaction is requested. For example, a second
            // nested scope records depth 2 and the first scope as its predecessor, and the catch
            // below pops it again if the request throws.
            _preScope = _current;
            _currentLevel = _recursiveLevel = (_recursiveLevel + 1);
            _current = this;
            _identity = Guid.NewGuid();

            _groupId = logger.BeginWriteTraceLog(LogLevel.Debug, "进入新的平台事务上下文范围，当前嵌套层级为: " + _currentLevel);
            try
            {
                // Only the protected constructor with a null definition and noTransOnNull true
                // skips the transaction. Such a scope just takes a place on the stack.
                if (definition == null && !noTransOnNull)
                {
                    definition = VALRELIOTransactionManager.CreateTransactionDefinition();
                }
                if (definition != null)
                {
                    InitializeTransaction(mgr, definition);
                }
            }
            catch (Exception)
            {
                // Dispose restores the depth and Current. If GetTransaction threw, _status is
                // still null, so no rollback is attempted.
                Dispose();
                throw;
            }
        }

        protected void InitializeTransaction(IPlatformTransactionManager mgr, ITransactionDefinition definition)
        {
            // Each scope without a supplied manager gets its own new TxScope manager.
            mgr = mgr ?? VALRELIOTransactionManager.CreateDefaultTxTransactionManager();
            var status = mgr.GetTransaction(definition);
            _status = status;
            _manager = mgr;
            // Only a newly started transaction is logged; a scope that joins an outer transaction
            // logs nothing here.
            if (status.IsNewTransaction)
            {
                WriteLog((type, method) =>
                {
                    logger.WriteTraceLog(LogLevel.Debug, string.Format("在服务方法{1}.{2}上开启Tx事务\"{0}\"成功", this._identity, type.FullName, method.Name));
                });
            }
        }
        #endregion
        #endregion

        #region base method

        /// <summary>
        /// 写日志
        /// </summary>
        protected virtual void WriteLog(Action<Type, MethodInfo> callback)
        {
        }

        public static DefaultTransactionScope Current
        {
            get
            {
                return _current;
            }
        }

        /// <summary>
        /// SetRollbackOnly
        /// </summary>
        public void SetRollbackOnly()
        {
            // Has no effect when there is no status or it is already completed. Once set, Complete
            // returns early and Dispose rolls back.
            var status = _status;
            if (status != null && !status.Completed)
            {
                status.SetRollbackOnly();
            }
        }

        #region Dispose / Complete
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                // Example: an outer scope at depth 1 is disposed while an inner one at depth 2 is
                // still open. The levels differ, the exception is thrown and the outer scope stays
                // undisposed.
                if (_recursiveLevel != _currentLevel)
                {
                    logger.WriteTraceLog(LogLevel.Error, "分布式事务上下文作用域没有按照后进先出的方式退出");
                    throw new InvalidOperationException("分布式事务上下文作用域没有按照后进先出的方式退出");
                }
                _recursiveLevel = (_recursiveLevel - 1);
                _current = _preScope;
                _disposed = true;
                logger.EndWriteTraceLog(_groupId,LogLevel.Debug, "退出新的分布式事务上下文范围，当前嵌套层级为: " + _currentLevel);

                //清理事务上下文
                if (_status != null && !_status.Completed)
                {
                    var status = _status;
                    var isNewTransaction = status.IsNewTransaction;
                    _manager.Rollback(status);
                    if (isNewTransaction)
                    {
                        WriteLog((type, method) =>
                        {
                            logger.WriteTraceLog(LogLevel.Error, string.Format("服务方法[{0}.{1}]执行失败，事务\"{2}\"全部回滚", type.FullName, method.Name, _identity));
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Complete
        /// </summary>
        public void Complete()
        {
            // Complete does not pop the scope, so Dispose must still follow, and calling Complete
            // after Dispose throws.
            if (_disposed)
            {
                throw new ObjectDisposedException("TransactionPlatformScope");
            }
            var status = _status;
            if (status != null && !status.Completed)
            {
                // A rollback-only status is left for Dispose to roll back rather than being
                // committed.
                if (status.RollbackOnly)
                {
                    return;
                }
                // Read before Commit, which may change the status.
                var isNewTransaction = status.IsNewTransaction;
                _manager.Commit(status);
                if (isNewTransaction)
                {
                    WriteLog((type, method) =>
                    {
                        logger.WriteTraceLog(LogLevel.Debug, string.Format("服务方法[{0}.{1}]上的事务\"{2}\"提交成功", type.FullName, method.Name, _identity));
                    });
                }
            }

        }
        #endregion

        #endregion

        #region private helpers method

        private static ITransactionDefinition CreateTransactionDefinition(PropagationOption option, IsolationLevel isolation,
         string transactionName)
        {
            // Uses the configured default timeout. The given name replaces the Guid name the
            // manager assigns, and it may be null.
            DefaultTransactionDefinition definition =
                VALRELIOTransactionManager.CreateTransactionDefinition(option, isolation, VALRELIOTransactionManager.DefaultTimeout);
            definition.Name = transactionName;
            return definition;
        }

        #endregion
    }

}
