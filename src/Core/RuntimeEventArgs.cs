/*
 * Carries a configuration object to runtime listeners, which read it through SysConfig. Only code
 * in the same assembly can build one, since the constructor is internal, and the value cannot be
 * replaced afterwards.
 */
using System;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// RuntimeEventArgs
    /// </summary>
    public class RuntimeEventArgs : EventArgs
    {
        private VALRELIOConfiguration _sysConfig;
        /// <summary>
        /// SysConfig
        /// </summary>
        public VALRELIOConfiguration SysConfig
        {
            get
            {
                return _sysConfig;
            }
        }

        /// <summary>
        /// RuntimeEventArgs
        /// </summary>
        internal RuntimeEventArgs(VALRELIOConfiguration config)
        {
            _sysConfig = config;
        }
    }
}
