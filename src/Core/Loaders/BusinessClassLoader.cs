/*
 * Finds runtime types, services, UI controllers and metadata streams by asking a chain of
 * BusinessClassLoader instances in order and taking the first non-null answer. Init fills the
 * chain with one loader made by the configured factory, and Clear tears it down. The chain, the
 * initialized flag and the factory are kept either in static fields or, when
 * RuntimeResolver.ThreadLocalMode is true, in the RuntimeResolver.ThreadLocalStorage table. The
 * class also hooks AppDomain.AssemblyResolve so that assemblies whose names end in ".biz" are
 * found under the module root's folders, and it can copy each one into a shadow directory before
 * loading it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Threading;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Core.Loaders
{
    /// <summary>
    /// Subclasses override the protected *Internal methods to answer queries; the static methods
    /// walk the chain and call them.
    /// </summary>
    public abstract class BusinessClassLoader
    {
        private static IGTPLog logger = VALRELIOLogManager.GetLogger<BusinessClassLoader>();
        /// <summary>
        /// Backing value for ClassLoaderIsInitialized, used only when ThreadLocalMode is false.
        /// </summary>
        private static bool _classLoaderIsInitialized = false;
        /// <summary>
        /// Shared loader chain used when ThreadLocalMode is false; in thread-local mode a separate
        /// list lives in the storage table.
        /// </summary>
        private static List<BusinessClassLoader> _loaders = new List<BusinessClassLoader>();
        /// <summary>
        /// Used only when ThreadLocalMode is false; the static constructor sets it, and the Factory
        /// setter does not write it.
        /// </summary>
        private static IBusinessClassLoaderFactory _factory = null;
        /// <summary>
        /// Root under which ShadowLoadAssemblyIfNeed places copies; it must be set before any load
        /// while IsHostToAspNet is true, because Path.Combine rejects a null path.
        /// </summary>
        private static string _shadowToDirectory;
        /// <summary>
        /// Unlike the other state, this flag is always static and is never kept in the thread-local
        /// table.
        /// </summary>
        private static bool _isHostToAspNet = false;

        public static bool ClassLoaderIsInitialized
        {
            get
            {
                // A missing entry in the table reads as false, so a fresh table reports the loader
                // as not initialized.
                if (RuntimeResolver.ThreadLocalMode)
                {
                    string key = typeof(BusinessClassLoader).FullName + "._classLoaderIsInitialized";
                    Hashtable dataSlots = RuntimeResolver.ThreadLocalStorage;

                    bool value = false;

                    if (dataSlots[key] != null)
                    {
                        value = (bool)dataSlots[key];
                    }

                    return value;
                }
                else
                {
                    return _classLoaderIsInitialized;
                }
            }
            set
            {
                if (RuntimeResolver.ThreadLocalMode)
                {
                    string key = typeof(BusinessClassLoader).FullName + "._classLoaderIsInitialized";
                    Hashtable dataSlots = RuntimeResolver.ThreadLocalStorage;

                    dataSlots[key] = value;
                }
                else
                {
                    _classLoaderIsInitialized = value;
                }
            }
        }

        internal static List<BusinessClassLoader> Loaders
        {
            get
            {
                if (RuntimeResolver.ThreadLocalMode)
                {
                    string key = typeof(BusinessClassLoader).FullName + "_loaders";
                    Hashtable dataSlots = RuntimeResolver.ThreadLocalStorage;

                    List<BusinessClassLoader> value = null;

                    // Creates and stores an empty list on first access, so callers always get a
                    // list they can lock, insert into and enumerate, never null.
                    if (!dataSlots.ContainsKey(key))
                    {
                        value = new List<BusinessClassLoader>();
                        dataSlots[key] = value;
                    }
                    else
                    {
                        value = (List<BusinessClassLoader>)dataSlots[key];
                    }

                    return value;
                }
                else
                {
                    return _loaders;
                }
            }
        }

        internal static IBusinessClassLoaderFactory Factory
        {
            get
            {
                if (RuntimeResolver.ThreadLocalMode)
                {
                    string key = typeof(BusinessClassLoader).FullName + "._factory";
                    Hashtable dataSlots = RuntimeResolver.ThreadLocalStorage;

                    IBusinessClassLoaderFactory value = (IBusinessClassLoaderFactory)dataSlots[key];
                    // In thread-local mode a missing factory is replaced with a new
                    // DefaultBusinessClassLoaderFactory and cached, so Init always has a factory.
                    if (value == null)
                    {
                        value = new DefaultBusinessClassLoaderFactory();
                        dataSlots[key] = value;
                    }

                    return value;
                }
                else
                {
                    return _factory;
                }
            }
            // Stores a value only when ThreadLocalMode is true; otherwise the assignment does
            // nothing.
            set
            {
                if (RuntimeResolver.ThreadLocalMode)
                {
                    string key = typeof(BusinessClassLoader).FullName + "._factory";
                    Hashtable dataSlots = RuntimeResolver.ThreadLocalStorage;

                    dataSlots[key] = value;
                }
            }
        }

        static BusinessClassLoader()
        {
            ClassLoaderIsInitialized = false;
            // A static constructor runs once, so the resolve handler is attached once for the
            // AppDomain, whatever the thread-local mode.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
            _factory = new DefaultBusinessClassLoaderFactory();
        }
        /// <summary>
        /// Index 0 puts the loader ahead of all others. List.Insert throws if the index is outside
        /// 0..Count. Init clears the list, so loaders inserted before it are dropped.
        /// </summary>
        public static void InsertLoader(int index, BusinessClassLoader loader)
        {
            Loaders.Insert(index, loader);
        }

        public static Type GetEntityRuntimeType(string metadataName)
        {
            // Select and FirstOrDefault are lazy, so loaders after the first non-null answer are
            // not called; an empty chain yields null.
            return Loaders.Select(loader => loader.GetEntityRuntimeTypeInternal(metadataName)).FirstOrDefault(t => t != null);
        }

        /// <summary>
        /// Default answer is null, so a loader that does not override this is skipped and the next
        /// loader is asked.
        /// </summary>
        protected virtual Type GetEntityRuntimeTypeInternal(string metadataName)
        {
            return null;
        }

        public static Type GetEnumRuntimeType(string metadataName)
        {
            return Loaders.Select(loader => loader.GetEnumRuntimeTypeInternal(metadataName)).FirstOrDefault(t => t != null);
        }

        protected virtual Type GetEnumRuntimeTypeInternal(string metadataName)
        {
            return null;
        }

        public static object GetService(Type serviceInterfaceType)
        {
            return Loaders.Select(loader => loader.GetServiceInternal(serviceInterfaceType)).FirstOrDefault(o => (o != null));
        }

        protected virtual object GetServiceInternal(Type serviceInterfaceType)
        {
            return null;
        }

        /// <summary>
        /// With no answer the result is null for a reference T; unboxing null to a value-type T
        /// throws NullReferenceException.
        /// </summary>
        public static T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }

        /// <summary>
        /// Same first-non-null rule as the other lookups, written as an explicit loop.
        /// </summary>
        public static Type GetServiceInterfaceType(string metadataName)
        {
            foreach (BusinessClassLoader classLoader in Loaders)
            {
                Type serviceInterfaceType = classLoader.GetServiceInterfaceTypeInternal(metadataName);

                if (serviceInterfaceType != null)
                {
                    return serviceInterfaceType;
                }
            }

            return null;
        }

        protected virtual Type GetServiceInterfaceTypeInternal(string metadataName)
        {
            return null;
        }

        public static object GetUIController(string controllerName)
        {
            return Loaders.Select(loader => loader.GetUIControllerInternal(controllerName)).FirstOrDefault(o => (o != null));
        }

        protected virtual object GetUIControllerInternal(string controllerName)
        {
            return null;
        }

        public static Stream GetMetadataStream(string metadataName)
        {
            return Loaders.Select(loader => loader.GetMetadataStreamInternal(metadataName)).FirstOrDefault(o => (o != null));
        }

        protected virtual Stream GetMetadataStreamInternal(string metadataName)
        {
            return null;
        }

        /// <summary>
        /// Same search as the one-argument overload, but each loader is also given the folder to
        /// look in.
        /// </summary>
        public static Stream GetMetadataStream(string metadataName, LoadFolder folder)
        {
            return Loaders.Select(loader => loader.GetMetadataStreamInternal(metadataName, folder)).FirstOrDefault(o => (o != null));
        }

        protected virtual Stream GetMetadataStreamInternal(string metadataName, LoadFolder folder)
        {
            return null;
        }

        /// <summary>
        /// Concatenates every loader's results in chain order; the sequence is lazy, so loaders are
        /// asked only when it is enumerated.
        /// </summary>
        internal static IEnumerable<MetadataRuntimeInfo> GetAllRuntimeMetadataInfos()
        {
            return Loaders.SelectMany(loader => loader.GetAllRuntimeMetadataInfosInternal());
        }

        /// <summary>
        /// An empty array, not null, keeps SelectMany working for loaders that do not override
        /// this.
        /// </summary>
        internal virtual IEnumerable<MetadataRuntimeInfo> GetAllRuntimeMetadataInfosInternal()
        {
            return new MetadataRuntimeInfo[0];
        }

        protected virtual void InitInternal()
        {
        }

        protected virtual void ClearInternal()
        {
        }

        /// <summary>
        /// Double-checked: the unlocked test skips locking once initialized, and the test under the
        /// lock stops two callers from both building the chain.
        /// </summary>
        internal static void Init()
        {
            if (!ClassLoaderIsInitialized)
            {
                Monitor.Enter(Loaders);
                try
                {
                    if (!ClassLoaderIsInitialized)
                    {
                        Loaders.Clear();

                        // InitInternal runs before Add, so if it throws, the chain stays empty,
                        // the flag stays false, and a later Init tries again.
                        BusinessClassLoader loader = Factory.CreateClassLoader();
                        loader.InitInternal();

                        Loaders.Add(loader);

                        ClassLoaderIsInitialized = true;
                    }
                }
                finally
                {
                    Monitor.Exit(Loaders);
                }
            }
        }

        /// <summary>
        /// Clears the flag first, then lets each loader release its resources in chain order before
        /// the list is emptied; the next Init rebuilds the chain.
        /// </summary>
        internal static void Clear()
        {
            ClassLoaderIsInitialized = false;

            List<BusinessClassLoader> loaders = Loaders;

            loaders.ForEach(loader => loader.ClearInternal());
            loaders.Clear();
        }

        public static string GetModuleRootPath()
        {
            string appDir = VALRELIOConfigurationManager.AppDirectory;

            if (appDir == null)
            {
                return null;
            }

            // For example, an AppDirectory of C:\app gives C:\app\Biz\Assembly; a null
            // AppDirectory makes the method return null.
            string rootPath = Path.Combine(appDir, "Biz", "Assembly");

            return rootPath;
        }

        internal static string ShadowToDirectory
        {
            set
            {
                _shadowToDirectory = value;
            }
            get
            {
                return _shadowToDirectory;
            }
        }

        public static bool IsHostToAspNet
        {
            get { return _isHostToAspNet; }
            internal set { _isHostToAspNet = value; }
        }

        /// <summary>
        /// Visits the enum values from last to first in Enum.GetValues order, which sorts by
        /// numeric value. For values 0, 1 and 2 the callback sees 2, then 1, then 0, and a false
        /// return ends the walk early.
        /// </summary>
        internal static void DoLoadFolderIterator<TEnum>(Func<TEnum,bool> callback)
        {
            Array enumArray = Enum.GetValues(typeof(TEnum));
            for (int i = enumArray.GetLength(0) - 1; i >= 0; i--)
            {
                TEnum folder = (TEnum)Enum.ToObject(typeof(TEnum), enumArray.GetValue(i));
                bool ret = callback(folder);
                if (ret == false)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns null for names ending in .XmlSerializers or starting with System. or mscorlib.,
        /// so those requests are not searched for in the module folders.
        /// </summary>
        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            AssemblyName asmName = new AssemblyName(args.Name);
            if (asmName.Name.EndsWith(".XmlSerializers", StringComparison.OrdinalIgnoreCase)
                    || asmName.Name.StartsWith("System.", StringComparison.OrdinalIgnoreCase)
                    || asmName.Name.StartsWith("mscorlib.", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // Assemblies already listed in SystemInfo.DynamicAssemblies under the requested full
            // name are returned before any file search.
            Assembly finded = (Assembly)SystemInfo.DynamicAssemblies[args.Name];

            if (finded != null)
            {
                return finded; // 找到就可以返回了。
            }

            if (asmName.Name.EndsWith(".biz", StringComparison.OrdinalIgnoreCase))
            {
                Assembly asm = null;

                // The callback returns true while nothing is found, so folders are tried from the
                // last LoadFolder value down, and the first folder that yields an assembly wins.
                DoLoadFolderIterator<LoadFolder>(
                    folder =>
                    {
                        asm = ResolveBusinessRuntimeAssembly(asmName, folder, false);
                        return asm == null;
                    });

                return asm;
            }

            return null;
        }

        /// <summary>
        /// Returns null when there is no module root, no file, or a file whose identity differs.
        /// With throwOnError false, a file that fails to read or load is logged as a warning and
        /// also gives null.
        /// </summary>
        private static Assembly ResolveBusinessRuntimeAssembly(AssemblyName asmName, LoadFolder folder, bool throwOnError)
        {
            logger.WriteTraceLog(LogLevel.Trace,m=>m("从[{0}]目录，加载程序集[{1}]...", folder, asmName.FullName));
            string folderName = folder.ToString();
            string rootPath = GetModuleRootPath();

            if (rootPath == null)
            {
                return null;
            }

            // For example, root C:\app\Biz\Assembly, a folder whose name is F and assembly
            // Order.biz give C:\app\Biz\Assembly\F\Order.biz.dll.
            string path = Path.Combine(rootPath, folderName);
            string assemblyFileName = Path.Combine(path, asmName.Name + ".dll");

            if (!File.Exists(assemblyFileName))
            {
                return null;
            }

            Assembly asm = null;

            long beginTick = logger.BeginWriteTraceLog(LogLevel.Trace, m=>m("开始加载[{0}]下的程序集:{1}", folder, asmName.FullName));

            try
            {
                // GetAssemblyName reads the file's identity without loading it, so a file with a
                // different identity is rejected before any load.
                AssemblyName tempName = AssemblyName.GetAssemblyName(assemblyFileName);
                if (AssemblyNameEquals(asmName, tempName))
                {
                    // Sets CodeBase on the caller's AssemblyName so the load uses this exact file.
                    asmName.CodeBase = assemblyFileName;
                    asm = ShadowLoadAssemblyIfNeed(asmName);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // The early return of null above still passes through the finally block, so the
                // end-of-load log is always written.
                if (throwOnError)
                {
                    logger.WriteTraceLog(LogLevel.Error, m => m("[{0}]不是合法的程序集", assemblyFileName));
                    RuntimeResolver.ThrowTypeLoadError(ex);
                }
                else
                {
                    logger.WriteTraceLog(LogLevel.Warn, m => m("[{0}]不是合法的程序集", folder, asmName.FullName));
                }
            }
            finally
            {
                logger.EndWriteTraceLog(beginTick, LogLevel.Trace, m => m("[{0}]下的程序集[{1}]加载完成，{2}", folder, asmName.FullName,asm!=null ? "找到目标程序集":"未找到目标程序集"));
            }

            return asm;
        }

        /// <summary>
        /// Version, simple name (case-sensitive) and culture must all match before the public key
        /// tokens are compared.
        /// </summary>
        private static bool AssemblyNameEquals(AssemblyName asmName1, AssemblyName asmName2)
        {
            bool isNameEquals = (asmName1.Version == asmName2.Version)
                                && asmName1.Name == asmName2.Name
                                && asmName1.CultureInfo.Equals(asmName2.CultureInfo);

            if (!isNameEquals)
            {
                return false;
            }

            byte[] asmName1PublicKeyToken = asmName1.GetPublicKeyToken();
            byte[] asmName2PublicKeyToken = asmName2.GetPublicKeyToken();

            // When the requested name has a token, a file with a different token is rejected, but
            // a file with no token is accepted.
            if (asmName1PublicKeyToken != null)
            {
                if (asmName2PublicKeyToken != null)
                {
                    if (asmName1PublicKeyToken.Length != asmName2PublicKeyToken.Length)
                    {
                        return false;
                    }

                    for (int i = 0; i < asmName1PublicKeyToken.Length; i++)
                    {
                        if (asmName1PublicKeyToken[i] != asmName2PublicKeyToken[i])
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            else
            {
                // A requested name without a token matches only a file without a token; a file
                // with a token is logged as a mismatch and rejected.
                if (asmName2PublicKeyToken != null)
                {
                    logger.WriteTraceLog(LogLevel.Warn, m=>m(
                        "期望的程序集与目前找到的程序集文件签名不一致。期望的程序集名称是：{0}。找到的程序集名称是：{1}",
                        asmName1.FullName,
                        asmName2.FullName));
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// CodeBase must already hold the file location, because it is parsed as a Uri to find the
        /// local path.
        /// </summary>
        internal static Assembly ShadowLoadAssemblyIfNeed(AssemblyName asmName)
        {
            if (IsHostToAspNet)
            {
                string asmFilePath = new Uri(asmName.CodeBase).LocalPath;

                if (string.IsNullOrEmpty(asmFilePath) || !File.Exists(asmFilePath))
                {
                    return null;
                }

                // Keeps the name of the source file's parent folder, so
                // C:\app\Biz\Assembly\F\Order.biz.dll with a shadow root of D:\shadow is copied to
                // D:\shadow\F\Order.biz.dll.
                string shadowFolderName = Path.GetFileName(Path.GetDirectoryName(asmFilePath));

                string shadowFolderToDirectory = Path.Combine(_shadowToDirectory, shadowFolderName);
                string shadowFileName = Path.Combine(shadowFolderToDirectory, Path.GetFileName(asmFilePath));

                if (!File.Exists(shadowFileName))
                {
                    // The second existence check under the lock stops two threads from copying at
                    // once. File.Copy does not overwrite, so an existing copy is reused as it is.
                    lock (typeof(BusinessClassLoader))
                    {
                        if (!File.Exists(shadowFileName))
                        {
                            if (!Directory.Exists(shadowFolderToDirectory))
                            {
                                Directory.CreateDirectory(shadowFolderToDirectory);
                            }

                            File.Copy(asmFilePath, shadowFileName);
                        }
                    }
                }

                // Cloning leaves the caller's AssemblyName pointing at the source file while this
                // load uses the copy.
                asmName = asmName.Clone() as AssemblyName;
                asmName.CodeBase = shadowFileName;
            }

            // When IsHostToAspNet is false, the assembly loads straight from the CodeBase the
            // caller set.
            return Assembly.Load(asmName);
        }
    }
}
