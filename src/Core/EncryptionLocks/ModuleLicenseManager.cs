/*
 * Loads an embedded assembly and builds two dynamic-method delegates: one creates and initializes
 * its license object, and one calls that object's check. When the integration and web-host flags
 * are both set, the code checks each module serial number against the configured module name and
 * data. It keeps the passing names sorted for Verify. Verify accepts every name until that list
 * exists, and otherwise requires a stored name to be a prefix of the queried one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;

using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Config.Runtime;

namespace VALRELIO.Runtime.Core.EncryptionLocks
{
    /// <summary>
    /// 模块license管理器
    /// </summary>
    public static class ModuleLicenseManager
    {
        static IGTPLog logger = VALRELIOLogManager.GetLogger(typeof(ModuleLicenseManager));

        /// <summary>
        /// Stays null unless LoadModuleLicense runs with both flags set. While it is null, Verify
        /// checks nothing.
        /// </summary>
        static string[] _validModuleNames = null;
        
        /// <summary>
        /// 加载模块license数据
        /// </summary>
        internal static void LoadModuleLicense(VALRELIOConfiguration config)
        {
            object obj = null;
            System.Func<object,int,string,string,bool> verify = null;
            try
            {
                
                Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

                // The resource name is resolved relative to ModuleLicenseManager's namespace.
                Stream input = asm.GetManifestResourceStream(typeof(ModuleLicenseManager), "a.IL");
                MemoryStream output = new MemoryStream();
                input.CopyTo(output);
                byte[] buffer = output.ToArray();

                Assembly asmfunc = Assembly.Load(buffer);

                var licenseType = asmfunc.GetType("abc.A");
                DynamicMethod dm;
                // Passing true skips JIT visibility checks, so the emitted code can reach members
                // that would otherwise be inaccessible.
                dm = new DynamicMethod("A", licenseType, Type.EmptyTypes, true);
                var il = dm.GetILGenerator();
                var constructorInfo = licenseType.GetConstructor(Type.EmptyTypes);
                var local = il.DeclareLocal(licenseType);
                // The emitted body creates the instance, calls its method I, and returns the same
                // instance.
                il.Emit(OpCodes.Newobj, constructorInfo);
                il.Emit(OpCodes.Stloc, local);
                il.Emit(OpCodes.Ldloc, local);
                var mif = licenseType.GetMethod("I");
                il.Emit(OpCodes.Call, mif);
                il.Emit(OpCodes.Ldloc, local);
                il.Emit(OpCodes.Ret);
                var createLicense = (System.Func<object>)dm.CreateDelegate(typeof(System.Func<object>));
                obj = createLicense();//获取abc.A实例

                // The emitted body casts the object argument to the loaded type, forwards the int
                // and both strings unchanged to L, and returns L's bool.
                dm = new DynamicMethod("L", typeof(bool), new Type[] { typeof(object), typeof(int), typeof(string), typeof(string) }, true);
                il = dm.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Castclass, licenseType);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldarg_2);
                il.Emit(OpCodes.Ldarg_3);
                mif = licenseType.GetMethod("L");
                il.Emit(OpCodes.Call, mif);
                il.Emit(OpCodes.Ret);
                verify = (System.Func<object,int, string, string, bool>)dm.CreateDelegate(typeof(System.Func<object,int, string, string, bool>));
            }
            catch (System.Exception ex) { throw new VALRELIORuntimeException(ex, "000103", ex.Message); }

            try
            {
                // The check runs only when both flags hold. Otherwise _validModuleNames keeps its
                // current value.
                if (VALRELIOConfigurationManager.IsIntegration && VALRELIOApplicationManager.IsWebHost)
                {
                    List<string> metadataNames = new List<string>();

                    var serialNumbers = LockNativeMethods.ReadModuleSerialNumbers();
                    foreach (var serialNumber in serialNumbers)
                    {
                        // 找到匹配的License注册文件
                        ModulesConfig modulesConfig = config.GetSection<ModulesConfig>();
                        ModuleItemConfig moduleConfig = modulesConfig.GetModule(serialNumber);
                        string metadataName = moduleConfig.ModuleName;
                        string datas = moduleConfig.Data;

                        // 验证是否授权
                        bool sucessed = verify(obj,serialNumber, metadataName, datas);

                        // A failing module is logged and skipped, so only that module's name is
                        // left out, and the rest continue.
                        if (!sucessed)
                        {
                            logger.WriteTraceLog(LogLevel.Error, m => m("模块[{0}]的License信息不正确", metadataName));
                            continue;
                        }
                        // The trailing dot makes Verify match whole name segments: "Sales."
                        // matches "Sales.Orders" but not "SalesX" or "Sales".
                        metadataNames.Add(metadataName + ".");
                    }
                    // BinarySearch needs the sorted order.
                    metadataNames.Sort();
                    _validModuleNames = metadataNames.ToArray();
                }
            }
            finally
            {
                // This runs whether or not the check threw, so the license object is disposed in
                // both cases.
                if (obj != null)
                (obj as System.IDisposable).Dispose();
            }
        }

        /// <summary>
        /// 验证加密锁状态
        /// </summary>
        /// <param name="metadataName"></param>
        public static void Verify(string metadataName)
        { 
            if (_validModuleNames == null)
                return;

            if (metadataName == null)
                return;

            // BinarySearch passes the stored entry as x and the queried name as y, so a stored
            // prefix of the query counts as a match.
            int index = System.Array.BinarySearch(_validModuleNames, metadataName, PrefixStringComparer.Default);
            if (index < 0)
                throw new EncryptionLockErrorException("000001", metadataName);
        }

        class PrefixStringComparer : IComparer<string> 
        {
            public readonly static PrefixStringComparer Default = new PrefixStringComparer();

            public int Compare(string x, string y)
            {
                if (y.StartsWith(x))
                    return 0;

                // Without a prefix match, ordinary string order steers the search left or right.
                return x.CompareTo(y);
            }
        }
    }
}
