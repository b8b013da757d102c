/*
 * Defines where a metadata stream comes from: the abstract loader carries a root object type and a
 * priority, and two nested kinds read either an embedded assembly resource or a disk file. The
 * static CreateResourceLoader overloads choose the kind, and SetObjectType returns the same loader
 * so that creating and tagging fit in one expression. MetadataRuntimeInfo compares Priority when
 * two loaders claim one name in one folder, so a disk file (10) replaces an embedded resource (5).
 */
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Core.Loaders
{
    abstract class MetadataLoader
    {
        private RootObjectType _rootObjectType;

        public abstract Stream GetStream();

        public RootObjectType RootObjectType
        {
            get { return _rootObjectType; }
        }

        public MetadataLoader SetObjectType(RootObjectType objectType)
        {
            _rootObjectType = objectType;
            return this;
        }

        public abstract int Priority { get; }

        public abstract string ResourceType { get; }

        #region 静态方法

        public static MetadataLoader CreateResourceLoader(Assembly asm, string resourceName)
        {
            return new AssemblyEmbeddedMetadataLoader(asm, resourceName);
        }

        public static MetadataLoader CreateResourceLoader(string fileFullName)
        {
            return new FileMetadataLoader(fileFullName);
        }

        #endregion

        #region 内部类

        class AssemblyEmbeddedMetadataLoader : MetadataLoader
        {
            public AssemblyEmbeddedMetadataLoader(Assembly asm, string resourceName)
            {
                _asm = asm;
                _resourceName = resourceName;
            }

            /// <summary>
            /// Lower than the disk loader's 10, so an embedded resource gives way to a loose file
            /// with the same name in the same folder.
            /// </summary>
            public override int Priority
            {
                get { return 5; }
            }

            public override string ResourceType
            {
                get { return "Assembly"; }
            }

            private Assembly _asm;
            private string _resourceName;

            public override Stream GetStream()
            {
                // GetManifestResourceStream gives null when no resource has this name, which lets
                // MetadataRuntimeInfo fall through to the next folder's loader.
                return _asm.GetManifestResourceStream(_resourceName);
            }
        }

        class FileMetadataLoader : MetadataLoader
        {
            public FileMetadataLoader(string fileFullName)
            {
                _fileFullName = fileFullName;
            }

            public override Stream GetStream()
            {
                //产生Demand
                FileIOPermission perm = new FileIOPermission(FileIOPermissionAccess.Read, _fileFullName);
                // The permission is demanded on every call, and each call opens a new FileStream
                // that the caller must dispose.
                perm.Demand();

                return File.OpenRead(_fileFullName);
            }

            public override int Priority
            {
                get { return 10; }
            }

            public override string ResourceType
            {
                get { return "DiskFile"; }
            }

            private string _fileFullName;
        }

        #endregion
    }
}
