/*
 * Starts the runtime against a SQLite data source and checks what it builds from configuration. It
 * checks which data sources get a provider and how the connection string is put together. It
 * checks that DefaultTransactionScope commits or discards writes and nests as a stack. Transaction
 * and sequence settings must be read back as configured. A shared helper runs a scalar statement
 * with an optional @name parameter, and each insert runs inside its own scope. Row counts are then
 * read on a fresh connection.
 */
using System;
using System.Data;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.Core.Transactions;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Template for the database section: a usable "main" source and a "broken" one whose
        /// provider cannot be loaded; {0} puts extra elements inside the database element.
        /// </summary>
        private const string DATABASE = "<database>"
            + "<dataSource name=\"main\" provider=\"Mono.Data.Sqlite\" databaseType=\"sqlite\"><add key=\"Version\" value=\"3\" /><add key=\"Data Source\" value=\"|DataDirectory|/main.db\" /></dataSource>"
            + "<dataSource name=\"broken\" provider=\"No.Such.Provider\" databaseType=\"none\" />"
            + "{0}</database>";

        /// <summary>
        /// Runs one statement on an already open connection and returns its scalar result as an
        /// int; a null name means no parameter is bound.
        /// </summary>
        private static int Execute(IGTPDbProvider provider, IDbConnection connection, string sql, string name)
        {
            IDbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            if (name != null)
            {
                IDbDataParameter parameter = provider.CreateParameter();
                parameter.ParameterName = provider.CreateParameterName("name");
                parameter.Value = name;
                command.Parameters.Add(parameter);
            }
            // Statements with no result, such as CREATE or INSERT, give null from ExecuteScalar,
            // which is turned into 0.
            return Convert.ToInt32(command.ExecuteScalar() ?? 0);
        }

        /// <summary>
        /// Uses its own connection outside any scope, so it counts only rows that were committed.
        /// </summary>
        private static int CountOrders(IGTPDbProvider provider, string name)
        {
            using (IDbConnection connection = provider.CreateConnection())
            {
                connection.Open();
                return Execute(provider, connection, "SELECT COUNT(*) FROM orders WHERE name = @name", name);
            }
        }

        /// <summary>
        /// Writes a row in a scope; the connection stays open until the scope has ended.
        /// </summary>
        private static void InsertInScope(IGTPDbProvider provider, string name, Action<DefaultTransactionScope> end)
        {
            using (IDbConnection connection = provider.CreateConnection())
            {
                // The connection is opened only after the scope exists; the counts below depend on
                // the insert being governed by that scope.
                using (DefaultTransactionScope scope = new DefaultTransactionScope())
                {
                    connection.Open();
                    Execute(provider, connection, "INSERT INTO orders (name) VALUES (@name)", name);
                    // The callback decides the outcome; disposing the scope right after ends it
                    // with that outcome.
                    end(scope);
                }
            }
        }

        [Fact]
        public void ProvidersAndTransactionScopesWorkOnTheConfiguredDatabase()
        {
            // The sequence element goes inside the database section, while txTransaction follows
            // it as a sibling.
            TestApp.Create(string.Format(DATABASE, "<sequence dataSourceName=\"main\" poolSize=\"20\" />")
                + "<txTransaction isolation=\"Serializable\" timeout=\"30\" />");
            RuntimeManager.Start();
            try
            {
                // The "broken" source is left out of the names and yields null, the same as a name
                // that was never configured.
                Assert.Equal(new[] { "main" }, VALRELIODbProviderFactory.DataSourceNames);
                Assert.Null(VALRELIODbProviderFactory.GetDbProvider("broken"));
                Assert.Null(VALRELIODbProviderFactory.GetDbProvider("unknown"));
                IGTPDbProvider provider = VALRELIODbProviderFactory.GetDbProvider("main");
                Assert.Equal("sqlite", provider.DatabaseType);
                // The configured keys come out with Data Source first and Version last, although
                // the XML lists Version first.
                Assert.StartsWith("Data Source=", provider.ConnectionString);
                Assert.EndsWith("main.db;Version=3", provider.ConnectionString);

                using (IDbConnection connection = provider.CreateConnection())
                {
                    connection.Open();
                    // The table is created outside any scope, so it exists for every insert that
                    // follows.
                    Execute(provider, connection, "CREATE TABLE orders (name TEXT)", null);
                }
                // Three endings: Complete keeps the row, no Complete discards it, and
                // SetRollbackOnly discards it even if Complete is called afterwards.
                InsertInScope(provider, "completed", scope => scope.Complete());
                InsertInScope(provider, "not completed", scope => { });
                InsertInScope(provider, "rollback only", scope => { scope.SetRollbackOnly(); scope.Complete(); });
                Assert.Equal(1, CountOrders(provider, "completed"));
                Assert.Equal(0, CountOrders(provider, "not completed"));
                Assert.Equal(0, CountOrders(provider, "rollback only"));

                // Scopes form a stack: Current is the newest, and disposing the outer one while
                // the inner one is open throws, so they must be disposed innermost first.
                DefaultTransactionScope outer = new DefaultTransactionScope();
                DefaultTransactionScope inner = new DefaultTransactionScope();
                Assert.Same(inner, DefaultTransactionScope.Current);
                Assert.Throws<InvalidOperationException>(() => outer.Dispose());
                inner.Dispose();
                outer.Dispose();
                Assert.Null(DefaultTransactionScope.Current);

                Assert.Equal(IsolationLevel.Serializable, VALRELIOTransactionManager.DefaultIsolationLevel);
                Assert.Equal(30, VALRELIOTransactionManager.DefaultTimeout);
                // Propagation is not set in the configuration, so Required is the default value.
                Assert.Equal(PropagationOption.Required, VALRELIOTransactionManager.DefaultPropagation);

                SequenceConfig sequence = DatabaseConfig.Instance.SequenceConfig;
                Assert.Equal("main", sequence.DataSourceName);
                Assert.Equal(20, sequence.PoolSize);
            }
            finally
            {
                RuntimeManager.Stop();
            }
            // Stop clears the providers, so the same name now gives null.
            Assert.Null(VALRELIODbProviderFactory.GetDbProvider("main"));
        }

        [Fact]
        public void SequenceWithoutDataSourceNameStopsTheStart()
        {
            // A sequence element with no dataSourceName makes Start fail with a configuration
            // error.
            TestApp.Create(string.Format(DATABASE, "<sequence poolSize=\"5\" />"));
            try
            {
                VALRELIOConfigurationException ex = Assert.Throws<VALRELIOConfigurationException>(() => RuntimeManager.Start());
                Assert.Contains("CONFIG_SEQUENCE_DATASOURCE_NAME_IS_NULL", ex.Message);
            }
            finally
            {
                // Stop runs even after the failed Start, so the next test can start from a clean
                // state.
                RuntimeManager.Stop();
            }
        }
    }
}
