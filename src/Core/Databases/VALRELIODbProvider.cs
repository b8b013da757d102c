namespace VALRELIO.Runtime.Core.Databases
{
    #region Using Directives

    using System;
    using System.Data;
    using Spring.Data.Common;

    #endregion

    /// <summary>
    /// A custom Spring Database Provider class used in building Data Source instances.
    /// This class wraps an inner Spring Database Provider class instance.
    /// </summary>
    /// <remarks>
    /// Used internally and so not to be made public to this wider framework.
    /// </remarks>
    class VALRELIODbProvider :
        IGTPDbProvider,
        Spring.Data.Common.IDbProvider
    {
        #region Private Fields

        private string _dataSourceName;
        private IDbProvider _innerDbProvider;
        private string _providerName;
        private string _databaseType;

        #endregion

        #region Ctors

        /// <summary>
        /// An internal convenience Ctor.
        /// </summary>
        /// <param name="dsName">DataSource Name</param>
        /// <param name="ds">Inner Database Provider Object.</param>
        /// <param name="providerName">Name of Database Provider</param>
        /// <param name="databaseType">Database Type</param>
        internal
        VALRELIODbProvider(
         string dsName,
         IDbProvider ds,
         string providerName,
         string databaseType)
        {
            _dataSourceName = dsName;
            _providerName = providerName;
            _databaseType = databaseType;
            _innerDbProvider = ds;
        }

        #endregion

        #region IGTPDbProvider Members

        /// <summary>
        /// Name of Database Provider
        /// </summary>
        string IGTPDbProvider.ProviderName
        {
            get { return _providerName; }
        }

        /// <summary>
        /// Name of the DataSource.
        /// </summary>
        string IGTPDbProvider.DataSourceName
        {
            get { return _dataSourceName; }
        }

        /// <summary>
        /// Database Type
        /// </summary>
        string IGTPDbProvider.DatabaseType {
            get { return _databaseType; }
        }

        #endregion

        #region IDbProvider Members

        string IDbProvider.ConnectionString
        {
            get
            {
                return _innerDbProvider.ConnectionString;
            }
            set
            {
                _innerDbProvider.ConnectionString = value;
            }
        }

        IDbCommand IDbProvider.CreateCommand()
        {
            return _innerDbProvider.CreateCommand();
        }

        object IDbProvider.CreateCommandBuilder()
        {
            return _innerDbProvider.CreateCommandBuilder();
        }

        IDbConnection IDbProvider.CreateConnection()
        {
            return _innerDbProvider.CreateConnection();
        }

        IDbDataAdapter IDbProvider.CreateDataAdapter()
        {
            return _innerDbProvider.CreateDataAdapter();
        }

        IDbDataParameter IDbProvider.CreateParameter()
        {
            return _innerDbProvider.CreateParameter();
        }

        string IDbProvider.CreateParameterName(string name)
        {
            return _innerDbProvider.CreateParameterName(name);
        }

        string IDbProvider.CreateParameterNameForCollection(string name)
        {
            return _innerDbProvider.CreateParameterNameForCollection(name);
        }

        IDbMetadata IDbProvider.DbMetadata
        {
            get { return _innerDbProvider.DbMetadata; }
        }

        string IDbProvider.ExtractError(Exception e)
        {
            return _innerDbProvider.ExtractError(e);
        }

        bool IDbProvider.IsDataAccessException(Exception e)
        {
            return _innerDbProvider.IsDataAccessException(e);
        }

        #endregion

        #region Extra Overrides

        public
         override int GetHashCode()
        {
            string cs = _innerDbProvider.ConnectionString;
            if (cs == null)
                cs = "";
            return cs.GetHashCode();
        }

        public
        override bool Equals(object obj)
        {
            return (obj is VALRELIODbProvider &&
                    ((VALRELIODbProvider)obj)._innerDbProvider.ConnectionString ==
                        _innerDbProvider.ConnectionString);
        }

        #endregion
    }
}
