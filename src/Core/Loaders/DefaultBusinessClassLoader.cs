/*
 * Builds one MetadataRuntimeInfoDictionary from the module root's load folders and answers every
 * lookup from it. InitInternal clears the cache and, for each LoadFolder value the folder iterator
 * supplies, InitClassLoader scans that folder if it exists on disk. DLLs go through
 * DoLoadBusinessAssembly, which registers attributed types from business assemblies and embedded
 * metadata resources from metadata assemblies. Loose metadata files are registered as disk
 * loaders. The Get members only read the cache and return null for unknown names or kinds; the
 * service and controller getters also create an instance of the class they find.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using System.Xml.Serialization;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Core.Loaders
{
    internal sealed class DefaultBusinessClassLoader : BusinessClassLoader
    {
        /// <summary>
        /// The one registry filled by the parallel loading tasks and read by every lookup; it is
        /// assigned only in the constructor and emptied in place by Clear.
        /// </summary>
        private MetadataRuntimeInfoDictionary _cache;
        private static IGTPLog logger = VALRELIOLogManager.GetLogger<DefaultBusinessClassLoader>();

        internal sealed override IEnumerable<MetadataRuntimeInfo> GetAllRuntimeMetadataInfosInternal()
        {
            return _cache.GetAllRuntimeMetadataInfos();
        }

        public DefaultBusinessClassLoader()
        {
            _cache = new MetadataRuntimeInfoDictionary();
        }

        protected override Stream GetMetadataStreamInternal(string metadataName)
        {
            return _cache.GetStream(metadataName);
        }

        protected override Stream GetMetadataStreamInternal(string metadataName, LoadFolder folder)
        {
            return _cache.GetStream(metadataName, folder);
        }

        protected override Type GetServiceInterfaceTypeInternal(string metadataName)
        {
            return _cache.GetRuntimeClass(metadataName, MetadataRuntimeType.Interface);
        }

        protected override Type GetEntityRuntimeTypeInternal(string metadataName)
        {
            MetadataRuntimeInfo info = _cache.GetRuntimeInfo(metadataName);
            if (info == null)
            {
                return null;
            }

            // Entity is searched through every folder before Poco is tried, so an Entity
            // registered in any folder wins over a Poco registered in the User folder.
            return info.GetRuntimeType(MetadataRuntimeType.Entity)
                ?? info.GetRuntimeType(MetadataRuntimeType.Poco);
        }

        protected override Type GetEnumRuntimeTypeInternal(string metadataName)
        {
            return _cache.GetRuntimeClass(metadataName, MetadataRuntimeType.Enumeration);
        }

        /// <summary>
        /// The interface's own BusinessAttribute supplies the metadata name, and the Service kind
        /// selects the class; an interface without the attribute, a missing class, or a class that
        /// does not implement the interface all give null.
        /// </summary>
        protected override object GetServiceInternal(Type serviceInterfaceType)
        {
            BusinessAttribute attr = Attribute.GetCustomAttribute(serviceInterfaceType, typeof(BusinessAttribute)) as BusinessAttribute;

            if (attr == null)
            {
                return null;
            }

            Type implType = _cache.GetRuntimeClass(attr.MetadataName, MetadataRuntimeType.Service);

            if (implType == null)
            {
                logger.WriteTraceLog(LogLevel.Debug, string.Format("未找到元数据[{0}]对应的服务的实现类。", attr.MetadataName));
                return null;
            }

            //检查实现类是否实现了serviceInterfaceType接口
            if (!serviceInterfaceType.IsAssignableFrom(implType))
            {
                logger.WriteTraceLog(LogLevel.Debug, string.Format("服务实现类[{0}]未实现接口:{1}。", implType.FullName, serviceInterfaceType.FullName));
                return null;
            }

            // The true argument allows a non-public parameterless constructor to be used.
            return Activator.CreateInstance(implType,true);
        }

        protected override object GetUIControllerInternal(string controllerName)
        {
            Type controllerRuntimeType = _cache.GetRuntimeClass(controllerName, MetadataRuntimeType.UIController);

            if (controllerRuntimeType != null)
            {
                // Unlike services, controllers need a public parameterless constructor because the
                // non-public flag is not passed.
                return Activator.CreateInstance(controllerRuntimeType);
            }
            else
            {
                logger.WriteTraceLog(LogLevel.Debug, string.Format("未找到与[{0}]关联的控制器。", controllerName));
                return null;
            }
        }

        /// <summary>
        /// The flag is read again inside the lock on this loader, so two callers cannot both clear;
        /// the flag is reset before the cache is emptied.
        /// </summary>
        protected override void ClearInternal()
        {
            if (ClassLoaderIsInitialized)
            {
                lock (this)
                {
                    if (ClassLoaderIsInitialized)
                    {
                        ClassLoaderIsInitialized = false;
                        _cache.Clear();                        
                    }
                }
            }
        }

        protected override void InitInternal()
        {
            // Emptied first so a repeated initialization starts with no registrations; with no
            // module root path the method returns below and ClassLoaderIsInitialized keeps its old
            // value.
            _cache.Clear();

            string moduleRootDir = GetModuleRootPath();

            if (string.IsNullOrEmpty(moduleRootDir))
            {
                return;
            }

            long beginTick = logger.BeginWriteTraceLog(LogLevel.Info, "开始初始化Assembly目录下的程序集");
            DoLoadFolderIterator<LoadFolder>(folder =>
            {
                // Each folder is the subdirectory named after the enum value, e.g. LoadFolder.User
                // maps to the root path combined with User.
                string folderPath = Path.Combine(moduleRootDir, folder.ToString());
                // Read permission on the folder is demanded before it is listed; a denied demand
                // throws a SecurityException out of InitInternal.
                new FileIOPermission(FileIOPermissionAccess.Read, folderPath).Demand();
                DirectoryInfo di = new DirectoryInfo(folderPath);
                if (di.Exists)
                {
                    InitClassLoader(di, folder);
                }

                return true;
            });
            logger.EndWriteTraceLog(beginTick, LogLevel.Info, "完成初始化Assembly目录下的程序集");

            //已经处于线程互斥状态，可以直接赋值
            ClassLoaderIsInitialized = true;
        }

        /// <summary>
        /// Initializes the class loader.
        /// </summary>
        /// <param name="di">The di.</param>
        private void InitClassLoader(DirectoryInfo di, LoadFolder folder)
        {
            // A folder named .svn registers nothing.
            if (di.Name == ".svn")
            {
                return;
            }

            // DLLs in the folder and all its subdirectories are handled before loose metadata
            // files; because a disk loader outranks an embedded one, which of the two wins does
            // not depend on this order.
            FileInfo[] dlls = di.GetFiles("*.dll", SearchOption.AllDirectories);
            Common.ParallelUtils.ParallelAndWaitAll(dlls,
                file =>
                {
                    //业务程序集
                    DoLoadBusinessAssembly(file, folder);
                },
                fi => string.Format("开始异步加载和分析[{0}]下的程序集：{1}", folder, fi.Name));
            

            // The wildcard only narrows the list and IsMetadataFile decides; each accepted file
            // becomes a disk loader tagged with its root object type, registered under the full
            // name taken from the file name, with the file itself as dependency.
            FileInfo[] xmlFiles = di.GetFiles("*.metadata.*", SearchOption.AllDirectories);
            Common.ParallelUtils.ParallelAndWaitAll(xmlFiles,
                file =>
                {
                    string name = file.FullName;
                    if (!Metadata.Model.RootObjectTypeHelper.IsMetadataFile(name))
                    {
                        return;
                    }

                    Metadata.Model.RootObjectType objType = Metadata.Model.RootObjectTypeHelper.GetRootObjectType(name);
                    MetadataLoader loader = MetadataLoader.CreateResourceLoader(name).SetObjectType(objType);
                    string metadataName = Metadata.Model.RootObjectTypeHelper.GetRootObjectFullName(name);
                    _cache.Add(metadataName, folder, loader, Dependency.GetFileDependency(name));
                }, 
                fi => string.Format("开始异步加载和分析[{0}]下的程序集：{1}", folder, fi.Name));
        }

        private void DoLoadBusinessAssembly(FileInfo file, LoadFolder folder)
        {
            AssemblyName asmName = null;
            try
            {
                // GetAssemblyName throws for files that are not managed assemblies, such as native
                // DLLs; those are logged at Debug and skipped.
                asmName = AssemblyName.GetAssemblyName(file.FullName);
            }
            catch (Exception)
            {
                logger.WriteTraceLog(LogLevel.Debug, m => m("[{0}]不是合法的程序集文件", file.FullName));
                return;
            }

            // CodeBase is set on a clone, carrying the file's full path into
            // ShadowLoadAssemblyIfNeed.
            asmName = (AssemblyName)asmName.Clone();
            asmName.CodeBase = file.FullName;                

            //允许集成开发进行调试，构建时进行Shadow复制
            Assembly asm = ShadowLoadAssemblyIfNeed(asmName);
            // A null assembly or one without a BusinessAssemblyInfo.xml resource counts as None
            // and is logged as an error below.
            AssemblyType asmType = GetAssemblyType(asm);

            //不是合法的业务模块
            if (asmType == AssemblyType.None)
            {
                logger.WriteTraceLog(LogLevel.Error, m => m("[{0}]不是合法的业务模块DLL", file.FullName));
                return;
            }

            if (asmType == AssemblyType.Business)
            {
                // Each type carrying BusinessAttribute is registered under the attribute's
                // MetadataName with the kind from its RuntimeType, so types of different kinds can
                // share one name; a second type of the same kind, name and folder throws.
                VALRELIO.Runtime.Common.RuntimeResolver.ResolveRuntimeTypes(asm, new RuntimeResolver.IfDefinedAttributeThenDoAction<BusinessAttribute>(
                    (t, attr) =>
                    {
                        _cache.Add(attr.MetadataName, folder, t, attr.RuntimeType, Dependency.GetFileDependency(file.FullName));
                    }));
            }
            else if (asmType == AssemblyType.Metadata)
            {
                // Each accepted embedded resource becomes an assembly loader of priority 5 whose
                // dependency is the DLL, not the resource.
                foreach (string resourceName in asm.GetManifestResourceNames())
                {
                    if (!Metadata.Model.RootObjectTypeHelper.IsMetadataFile(resourceName))
                    {
                        continue;
                    }

                    Metadata.Model.RootObjectType objType = Metadata.Model.RootObjectTypeHelper.GetRootObjectType(resourceName);
                    MetadataLoader loader = MetadataLoader.CreateResourceLoader(asm, resourceName).SetObjectType(objType);
                    string metadataName = Metadata.Model.RootObjectTypeHelper.GetRootObjectFullName(resourceName);
                    _cache.Add(metadataName, folder, loader, Dependency.GetFileDependency(file.FullName));
                }
            }
        }

        /// <summary>
        /// Gets the type of the asm.
        /// </summary>
        /// <param name="asm">The asm.</param>
        /// <returns></returns>
        internal static AssemblyType GetAssemblyType(Assembly asm)
        {
            if (asm == null)
            {
                return AssemblyType.None;
            }

            AssemblyType asmType = AssemblyType.None;
            BusinessAssemblyInfo busInfo = GetBusinessAssemblyInfo(asm);
            if (busInfo != null)
            {
                asmType = busInfo.AssemblyType;
            }

            return asmType;           
        }

        /// <summary>
        /// Looks for BusinessAssemblyInfo.xml by exact name first, then by a case-insensitive
        /// suffix match, which finds names prefixed by a namespace such as
        /// Module.Core.BusinessAssemblyInfo.xml; the first match in resource order is used.
        /// </summary>
        private static BusinessAssemblyInfo GetBusinessAssemblyInfo(Assembly asm)
        {
            if (asm == null)
            {
                return null;
            }

            Stream stream = asm.GetManifestResourceStream("BusinessAssemblyInfo.xml");
            if (stream == null)
            {
                var resNames = asm.GetManifestResourceNames();
                var foundName = resNames.FirstOrDefault(
                    resName => resName.EndsWith("BusinessAssemblyInfo.xml", StringComparison.OrdinalIgnoreCase)
                               || string.Compare(resName, "BusinessAssemblyInfo.xml", ignoreCase: true) == 0);
                if (foundName == null)
                {
                    return null;
                }

                stream = asm.GetManifestResourceStream(foundName);
            }

            if (stream == null)
            {
                return null;
            }

            // The stream is disposed after deserializing; malformed XML makes XmlSerializer throw
            // InvalidOperationException, which is not caught here or in DoLoadBusinessAssembly.
            XmlSerializer ser = new XmlSerializer(typeof(BusinessAssemblyInfo));
            using (stream)
            {
                return (BusinessAssemblyInfo)ser.Deserialize(stream);
            }
        }
    }
}
