/*
 * Runtime exception whose Message is rebuilt on each read from TypeName, ErrorCodePrefix, the
 * error code and the parameters. Subclasses change the text by overriding those two properties;
 * VALRELIOConfigurationException does so with TypeName.
 */
using System;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 运行时异常。错误码形如 "000002$REPEAT_START_RUNTIME"，错误码和参数都写进消息。
    /// </summary>
    [Serializable]
    public class VALRELIORuntimeException : Exception
    {
        private readonly string _errorCode;
        private readonly object[] _parameters;
        /// <summary>
        /// Default prefix put before every error code.
        /// </summary>
        private string _errorCodePrefix = "RT";

        public VALRELIORuntimeException(string errorCode, params object[] parameters)
            : this(null, errorCode, parameters)
        {
        }

        /// <summary>
        /// The base class receives the bare code, but the override below replaces what Message
        /// returns.
        /// </summary>
        public VALRELIORuntimeException(Exception innerException, string errorCode, params object[] parameters)
            : base(errorCode, innerException)
        {
            _errorCode = errorCode;
            _parameters = parameters;
        }

        /// <summary>
        /// 异常类型名称
        /// </summary>
        public virtual string TypeName
        {
            get { return "VALRELIORuntimeException"; }
        }

        /// <summary>
        /// 错误码前缀
        /// </summary>
        protected virtual string ErrorCodePrefix
        {
            get { return _errorCodePrefix; }
            set { _errorCodePrefix = value; }
        }

        public override string Message
        {
            get
            {
                // E.g. code "000002$REPEAT_START_RUNTIME" with parameters 1 and "x" gives
                // "VALRELIORuntimeException: RT-000002$REPEAT_START_RUNTIME [1, x]". With no
                // parameters, the bracket part is left off.
                string message = string.Format("{0}: {1}-{2}", TypeName, ErrorCodePrefix, _errorCode);
                if (_parameters != null && _parameters.Length > 0)
                {
                    message += " [" + string.Join(", ", _parameters) + "]";
                }
                return message;
            }
        }
    }
}
