/*
 * Holds process-wide transaction defaults (propagation, isolation and timeout) and builds
 * Spring.NET transaction definitions and TxScope-based transaction managers from them. The
 * defaults start as Required, ReadCommitted and -1, and InitTransactionProviders replaces them
 * from a configuration section. The static fields are read and written without locking.
 */
using System;
using System.Data;
using Spring.Transaction;
using Spring.Transaction.Support;
using Spring.Transaction.TxScope;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Common.Logging;


namespace VALRELIO.Runtime.Core.Transactions
{
    /// <summary>
    /// 外部方便用使用(spring)
    /// </summary>
    public static class VALRELIOTransactionManager
    {
        #region private members

        //默认传播行为
        private static PropagationOption _defaultPropagation = PropagationOption.Required;
        //默认隔离级别
        private static IsolationLevel _defaultIsolationLevel;
        //默认事务超时秒数
        private static int _defaultTimeout = -1;
        #endregion

        #region public members

        /// <summary>
        /// Constant copy of the initial propagation. DefaultPropagation reflects the configured
        /// value and may differ from it.
        /// </summary>
        public const PropagationOption DEFAULT_PROPAGATION = PropagationOption.Required;

        /// <summary>
        /// 事务单元的默认传播行为
        /// </summary>
        public static PropagationOption DefaultPropagation
        {
            get { return _defaultPropagation; }
        }

        ///<summary>
        ///this value is not used for Microsoft Distributed Transaction Coordinator(MS DTC) transactions. 
        ///</summary>
        ///<remarks>The isolation level specifies the transaction locking behavior for 
        ///the connection. The default is ReadCommitted.</remarks>
        public static IsolationLevel DefaultIsolationLevel
        {
            get { return _defaultIsolationLevel; }
        }

        ///<summary>
        ///Transaction timeout in seconds.
        ///</summary>
        public static int DefaultTimeout
        {
            get { return _defaultTimeout; }
        }
        #endregion

        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger(typeof(VALRELIOTransactionManager));

        /// <summary>
        /// ReadCommitted holds until InitTransactionProviders sets another isolation level.
        /// </summary>
        static VALRELIOTransactionManager()
        {
            _defaultIsolationLevel = IsolationLevel.ReadCommitted;
        }

        public static IPlatformTransactionManager CreateDefaultTxTransactionManager()
        {
            // Every call builds a new manager. Nested transactions are allowed, and a failed
            // commit triggers a rollback.
            TxScopeTransactionManager defaultTransactionManager = new TxScopeTransactionManager
            {
                DefaultTimeout = _defaultTimeout,
                RollbackOnCommitFailure = true,
                NestedTransactionsAllowed = true
            };
            // Spring's property-initialization callback, called directly because the manager is
            // created here with new.
            defaultTransactionManager.AfterPropertiesSet();
            return defaultTransactionManager;
        }

        public static DefaultTransactionDefinition CreateTransactionDefinition()
        {
            // Uses the current defaults, so a definition created after InitTransactionProviders
            // picks up the configured values.
            return CreateTransactionDefinition(_defaultPropagation, _defaultIsolationLevel, _defaultTimeout);
        }

        #region member methods
        internal static DefaultTransactionDefinition CreateTransactionDefinition(PropagationOption propagation, IsolationLevel isolation, int timeout)
        {
            DefaultTransactionDefinition definition = new DefaultTransactionDefinition();
            //Spring的事务PlatformTransactionManager有一个超时的参数，
            //它是以秒为单位计的。默认下，这个超时设置为底层事务系统的默认超时（最大完成事务时间）。
            //更长的超时就被简单地改为默认值。Ado.Net TimeOut == 0 is infinite time.
            definition.TransactionTimeout = timeout;
            // NotSupported, RequiresNew, Supports and Nested map by name. Required and any other
            // option fall through to Required.
            switch (propagation)
            {
                case PropagationOption.NotSupported:
                    definition.PropagationBehavior = TransactionPropagation.NotSupported;
                    break;
                case PropagationOption.RequiresNew:
                    definition.PropagationBehavior = TransactionPropagation.RequiresNew;
                    break;
                case PropagationOption.Supports:
                    definition.PropagationBehavior = TransactionPropagation.Supports;
                    break;
                case PropagationOption.Nested:
                    definition.PropagationBehavior = TransactionPropagation.Nested;
                    break;
                default:
                    definition.PropagationBehavior = TransactionPropagation.Required;
                    break;

            }
            definition.TransactionIsolationLevel = isolation;
            // Each definition gets a new Guid as its name.
            definition.Name = Guid.NewGuid().ToString();
            return definition;
        }

        #endregion

        #region Initialize Method

        internal static void InitTransactionProviders(TxTransactionConfigSection txTransaction)
        {
            string propagation = txTransaction.Propagation;
            string isolation = txTransaction.Isolation;
            int timeout = txTransaction.Timeout;
            // Empty strings keep the previous default. Names parse case-insensitively, so
            // "requiresnew" selects RequiresNew, and an unknown name makes Enum.Parse throw.
            if (!String.IsNullOrEmpty(propagation))
            {
                _defaultPropagation = (PropagationOption)
                    (Enum.Parse(typeof(PropagationOption), propagation, true));
            }
            if (!String.IsNullOrEmpty(isolation))
            {
                _defaultIsolationLevel = (IsolationLevel)
                    (Enum.Parse(typeof(IsolationLevel), isolation, true));
            }
            // The timeout is always overwritten, whatever value the section holds.
            _defaultTimeout = timeout;
        }
        #endregion
    }
}
