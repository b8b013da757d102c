/*
 * Records the file a registration came from; equality and hashing both ignore case, so paths
 * differing only in letter case count as one entry in a HashSet, and a null path hashes to zero
 * and prints as empty.
 */
using System;

namespace VALRELIO.Runtime.Core.Loaders
{
    class FileDependency : Dependency
    {
        private string _fullName;

        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        public override int GetHashCode()
        {
            if (_fullName != null)
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(_fullName);
            }

            return 0;
        }

        public override bool Equals(object obj)
        {
            return obj is FileDependency && string.Compare(((FileDependency)obj).FullName, _fullName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public override string ToString()
        {
            return _fullName ?? string.Empty;
        }
    }
}
