/*
 * Configuration error that only renames TypeName, so messages read
 * "VALRELIOConfigurationException: RT-<code> [...]" with the base class formatting.
 */
using System;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// 配置异常
    /// </summary>
    [Serializable]
    public class VALRELIOConfigurationException : VALRELIORuntimeException
    {
        public VALRELIOConfigurationException(string errorCode, params object[] parameters)
            : base(errorCode, parameters)
        {
        }

        public override string TypeName
        {
            get { return "VALRELIOConfigurationException"; }
        }
    }
}
