/*
 * String helpers that link RootObjectType values to metadata file names of the form
 * "name.metadata.type", with the type part in lower case.
 */
using System;
using System.IO;

namespace VALRELIO.Runtime.Metadata.Model
{
    public static class RootObjectTypeHelper
    {
        private static string[] extensions;
        public static string GetExtension(this RootObjectType type)
        {
            return GetExtension(type.ToString());
        }

        public static RootObjectType GetRootObjectType(string fileName)
        {
            // Everything after the first ".metadata." is parsed case-insensitively as the type, so
            // "a.metadata.X" gives the member named X. An unknown suffix makes Enum.Parse throw.
            int markerIndex = fileName.IndexOf(".metadata.");
            string type = fileName.Substring(markerIndex + ".metadata.".Length);
            return (RootObjectType)(Enum.Parse(typeof(RootObjectType), type, true));
        }

        public static string GetExtension(string typeName)
        {
            return ".metadata." + typeName.ToLower();
        }

        public static bool IsMetadataFile(string fileName)
        {
            // The index must be above zero, so a name that starts with the marker does not count
            // as a metadata file.
            return fileName.IndexOf(".metadata.") > 0;
        }

        public static string[] Extensions
        {
            get
            {
                // Built lazily on first use. Concurrent first calls may each build an array, and
                // the arrays have equal contents.
                if (extensions == null)
                {
                    string[] types = Enum.GetNames(typeof(RootObjectType));
                    string[] built = new string[types.Length];
                    for (int i = 0; i < types.Length; i++)
                    {
                        built[i] = GetExtension(types[i]);
                    }
                    // Published only when full, so another thread never sees empty entries.
                    extensions = built;
                }
                return extensions;
            }
        }

        public static string GetRootObjectFullName(string fileName)
        {
            // The directory part is dropped first, so "dir/a.metadata.x" gives "a". Names without
            // the marker, or starting with it, give null.
            FileInfo info = new FileInfo(fileName);
            fileName = info.Name;
            int markerIndex = fileName.IndexOf(".metadata.");
            if (markerIndex > 0)
            {
                return fileName.Substring(0, markerIndex);
            }
            return null;
        }
    }
}
