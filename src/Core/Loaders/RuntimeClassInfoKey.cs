/*
 * Dictionary key for a metadata name: equality is ordinal and case-sensitive and the hash is the
 * string's own, so names differing only in case are separate entries; a null name would fail in
 * GetHashCode, which GetValue avoids by rejecting null before building a key.
 */
using System.Diagnostics;

namespace VALRELIO.Runtime.Core.Loaders
{
    [DebuggerDisplay("{MetadataName}")]
    class RuntimeClassInfoKey
    {
        private string _metadataName;
        public string MetadataName
        {
            get { return _metadataName; }
        }

        public RuntimeClassInfoKey(string metadataName)
        {
            _metadataName = metadataName;
        }

        public override int GetHashCode()
        {
            return _metadataName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is RuntimeClassInfoKey && ((RuntimeClassInfoKey)obj)._metadataName == _metadataName;
        }

        public override string ToString()
        {
            return _metadataName;
        }
    }
}
