// Stand-in for Spring.NET's Spring.Transaction, .Support and .TxScope (not part of this code):
// a platform transaction manager over System.Transactions.TransactionScope, with only the members
// this runtime calls.
using System;
using System.Data;
using System.Transactions;
using Spring.Transaction;

namespace Spring.Transaction
{
    /// <summary>
    /// Spring.NET's enum also has Mandatory and Never, which this stub leaves out.
    /// </summary>
    public enum TransactionPropagation
    {
        Required,
        Supports,
        RequiresNew,
        NotSupported,
        Nested
    }

    public interface ITransactionDefinition
    {
        TransactionPropagation PropagationBehavior { get; }
        System.Data.IsolationLevel TransactionIsolationLevel { get; }
        /// <summary>
        /// Seconds; -1 means the transaction system's default.
        /// </summary>
        int TransactionTimeout { get; }
        string Name { get; }
    }

    public interface ITransactionStatus
    {
        bool IsNewTransaction { get; }
        bool RollbackOnly { get; }
        bool Completed { get; }
        void SetRollbackOnly();
    }

    public interface IPlatformTransactionManager
    {
        ITransactionStatus GetTransaction(ITransactionDefinition definition);
        void Commit(ITransactionStatus status);
        void Rollback(ITransactionStatus status);
    }
}

namespace Spring.Transaction.Support
{
    public class DefaultTransactionDefinition : ITransactionDefinition
    {
        public TransactionPropagation PropagationBehavior { get; set; }
        public System.Data.IsolationLevel TransactionIsolationLevel { get; set; } = System.Data.IsolationLevel.ReadCommitted;
        public int TransactionTimeout { get; set; } = -1;
        public string Name { get; set; }
    }
}

namespace Spring.Transaction.TxScope
{
    public class TxScopeTransactionManager : IPlatformTransactionManager
    {
        /// <summary>
        /// Seconds used when a definition gives -1; -1 here too means the transaction system's default.
        /// </summary>
        public int DefaultTimeout { get; set; } = -1;
        /// <summary>
        /// A TransactionScope whose commit fails has always rolled back, whatever this says.
        /// </summary>
        public bool RollbackOnCommitFailure { get; set; }
        public bool NestedTransactionsAllowed { get; set; }

        /// <summary>
        /// Nothing to prepare: System.Transactions needs no set-up.
        /// </summary>
        public void AfterPropertiesSet()
        {
        }

        public ITransactionStatus GetTransaction(ITransactionDefinition definition)
        {
            bool hasTransaction = System.Transactions.Transaction.Current != null;
            TransactionScopeOption option;
            switch (definition.PropagationBehavior)
            {
                case TransactionPropagation.RequiresNew:
                    option = TransactionScopeOption.RequiresNew;
                    break;
                case TransactionPropagation.NotSupported:
                    option = TransactionScopeOption.Suppress;
                    break;
                case TransactionPropagation.Supports:
                    // Joins a running transaction; without one the work runs without a transaction.
                    option = hasTransaction ? TransactionScopeOption.Required : TransactionScopeOption.Suppress;
                    break;
                case TransactionPropagation.Nested:
                    // System.Transactions has no savepoints, so a nested transaction joins the outer one.
                    if (hasTransaction && !NestedTransactionsAllowed)
                    {
                        throw new InvalidOperationException("Nested transactions are not allowed");
                    }
                    option = TransactionScopeOption.Required;
                    break;
                default:
                    option = TransactionScopeOption.Required;
                    break;
            }

            TransactionOptions options = new TransactionOptions();
            options.IsolationLevel = (System.Transactions.IsolationLevel)Enum.Parse(
                typeof(System.Transactions.IsolationLevel), definition.TransactionIsolationLevel.ToString());
            int timeout = definition.TransactionTimeout >= 0 ? definition.TransactionTimeout : DefaultTimeout;
            options.Timeout = timeout >= 0 ? TimeSpan.FromSeconds(timeout) : TransactionManager.DefaultTimeout;

            bool isNew = option == TransactionScopeOption.RequiresNew
                || (option == TransactionScopeOption.Required && !hasTransaction);
            return new TxScopeTransactionStatus(new TransactionScope(option, options), isNew);
        }

        public void Commit(ITransactionStatus status)
        {
            TxScopeTransactionStatus txStatus = (TxScopeTransactionStatus)status;
            // Completed is never checked before committing or rolling back. Spring.NET's
            // transaction managers throw an IllegalTransactionStateException when a completed
            // status is committed or rolled back again; here a second call goes on to the already
            // disposed scope.
            if (txStatus.RollbackOnly)
            {
                Rollback(status);
                return;
            }
            txStatus.Completed = true;
            txStatus.Scope.Complete();
            txStatus.Scope.Dispose();
        }

        public void Rollback(ITransactionStatus status)
        {
            TxScopeTransactionStatus txStatus = (TxScopeTransactionStatus)status;
            txStatus.Completed = true;
            txStatus.Scope.Dispose();
        }

        private class TxScopeTransactionStatus : ITransactionStatus
        {
            public TxScopeTransactionStatus(TransactionScope scope, bool isNewTransaction)
            {
                Scope = scope;
                IsNewTransaction = isNewTransaction;
            }

            public TransactionScope Scope { get; private set; }
            public bool IsNewTransaction { get; private set; }
            public bool RollbackOnly { get; private set; }
            public bool Completed { get; set; }

            public void SetRollbackOnly()
            {
                RollbackOnly = true;
            }
        }
    }
}
