/*
 * Exception for license-lock failures, whose error codes carry the LCK prefix.
 */
using System;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Core.EncryptionLocks
{
    [Serializable()]
    public class EncryptionLockErrorException : VALRELIORuntimeException
    {
        public override string TypeName
        {
            get { return "EncryptionLockErrorException"; }
        }

        public EncryptionLockErrorException(string errorNumber, params object[] parameters)
            : base(errorNumber, parameters)
        { }

        protected override string ErrorCodePrefix
        {
            get
            {
                // The getter returns LCK whatever value the setter has passed to the base.
                return "LCK";
            }
            set
            {
                base.ErrorCodePrefix = value;
            }
        }
    }
}
