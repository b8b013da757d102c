// Stand-in for Spring.NET's Spring.Data.Common (not part of this code): IDbProvider over
// System.Data.Common.DbProviderFactories, with only the members this runtime calls.
using System;
using System.Data;
using System.Data.Common;

namespace Spring.Data.Common
{
    public interface IDbMetadata
    {
        /// <summary>
        /// Prefix put before a parameter name in SQL text.
        /// </summary>
        string ParameterNamePrefix { get; }
    }

    public interface IDbProvider
    {
        string ConnectionString { get; set; }
        IDbMetadata DbMetadata { get; }
        IDbCommand CreateCommand();
        object CreateCommandBuilder();
        IDbConnection CreateConnection();
        IDbDataAdapter CreateDataAdapter();
        IDbDataParameter CreateParameter();
        string CreateParameterName(string name);
        string CreateParameterNameForCollection(string name);
        string ExtractError(Exception e);
        bool IsDataAccessException(Exception e);
    }

    public static class DbProviderFactory
    {
        /// <summary>
        /// Gives a provider for an ADO.NET provider invariant name registered in the machine or
        /// application configuration, or null when the name is not registered.
        /// </summary>
        public static IDbProvider GetDbProvider(string providerName)
        {
            try
            {
                return new DbProvider(DbProviderFactories.GetFactory(providerName));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private class DbProvider : IDbProvider, IDbMetadata
        {
            private readonly System.Data.Common.DbProviderFactory _factory;

            public DbProvider(System.Data.Common.DbProviderFactory factory)
            {
                _factory = factory;
            }

            public string ConnectionString { get; set; }

            public IDbMetadata DbMetadata
            {
                get { return this; }
            }

            public string ParameterNamePrefix
            {
                // The prefix is fixed at "@" for every provider in this stub, so
                // CreateParameterName("id") gives "@id" for any client. Spring.NET reads the
                // prefix from each provider's metadata, where its Oracle providers use ":".
                get { return "@"; }
            }

            public IDbCommand CreateCommand()
            {
                return _factory.CreateCommand();
            }

            public object CreateCommandBuilder()
            {
                return _factory.CreateCommandBuilder();
            }

            public IDbConnection CreateConnection()
            {
                DbConnection connection = _factory.CreateConnection();
                connection.ConnectionString = ConnectionString;
                return connection;
            }

            public IDbDataAdapter CreateDataAdapter()
            {
                return _factory.CreateDataAdapter();
            }

            public IDbDataParameter CreateParameter()
            {
                return _factory.CreateParameter();
            }

            public string CreateParameterName(string name)
            {
                return ParameterNamePrefix + name;
            }

            public string CreateParameterNameForCollection(string name)
            {
                return ParameterNamePrefix + name;
            }

            public string ExtractError(Exception e)
            {
                return e.Message;
            }

            public bool IsDataAccessException(Exception e)
            {
                return e is DbException;
            }
        }
    }
}
