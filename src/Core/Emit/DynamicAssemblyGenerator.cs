using System.Reflection;
using System.Reflection.Emit;
using System.Diagnostics;
using VALRELIO.Runtime.Core;

namespace VALRELIO.Runtime.Core.Emit
{
	/// <summary>
	/// IL动态程序集生成器
	/// </summary>
    public abstract class DynamicAssemblyGenerator
    {
        /// <summary>
        /// Both builders live for the generator's lifetime; every dynamic and factory type is
        /// defined into this one module.
        /// </summary>
        AssemblyBuilder _asmBuilder;
        ModuleBuilder _modBuilder;
        DynamicTypeGenerator _typeGenerator;

        /// <summary>
        /// IL动态程序集生成器
        /// </summary>
        /// <param name="dynamicAssemblyName"></param>
        protected DynamicAssemblyGenerator(string dynamicAssemblyName)
        {
            // The dynamic assembly takes the version of the executing assembly so that generated
            // types carry the same version as the runtime.
            AssemblyName asmName = new AssemblyName();
            asmName.Name = dynamicAssemblyName;
            asmName.Version = Assembly.GetExecutingAssembly().GetName().Version;
			// Run-and-save access with a module that has a file name lets SaveAssembly write the
			// assembly to disk.
            _asmBuilder = System.AppDomain.CurrentDomain.DefineDynamicAssembly(asmName, AssemblyBuilderAccess.RunAndSave);
            _modBuilder = _asmBuilder.DefineDynamicModule(dynamicAssemblyName, dynamicAssemblyName + ".dll");
            // The assembly is registered by full name so it can be found by name later; a second
            // generator with the same name and version makes this Add throw.
            SystemInfo.DynamicAssemblies.Add(_asmBuilder.GetName().FullName,_asmBuilder);

            // Called from the base constructor, so the subclass override runs before the
            // subclass's own constructor body and must not rely on its fields.
            _typeGenerator = GetTypeGenerator(_asmBuilder, _modBuilder);
        }

        /// <summary>
        /// 获取具体的动态类型生成器
        /// </summary>
        /// <param name="asmBuilder"></param>
        /// <param name="modBuilder"></param>
        /// <returns></returns>
        protected abstract DynamicTypeGenerator GetTypeGenerator(AssemblyBuilder asmBuilder, ModuleBuilder modBuilder);

        /// <summary>
        /// 获取动态类型生成器实例。
        /// </summary>
        protected internal DynamicTypeGenerator TypeGenerator
        {
            get
            {
                return _typeGenerator;
            }
        }

        /// <summary>
        /// 保存动态生成程序集，用于产生、维护阶段调试使用
        /// </summary>
        [Conditional("DEBUG")]
        public void SaveAssembly()
        {
			// Only called from DEBUG builds; the file goes to the current directory.
			_asmBuilder.Save(_asmBuilder.GetName().Name + ".dll");		
        }
    }
}
