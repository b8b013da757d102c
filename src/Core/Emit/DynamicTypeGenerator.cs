/*
 * Base class for IL type generators that share one assembly builder and one module builder.
 * Subclasses map a key to its dynamic types through GetTypes. GetFactoryType then emits a
 * companion class implementing IDynamicFactory, whose CreateInstance unpacks an object array and
 * calls the matching constructor of the dynamic type. The static helpers emit short IL sequences
 * for loading, storing, casting and default values. The constants give the attribute sets used for
 * generated members.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using VALRELIO.Runtime.Core;

namespace VALRELIO.Runtime.Core.Emit
{
    /// <summary>
	/// IL的抽象动态类型生成器。
	/// </summary>
	public abstract class DynamicTypeGenerator
	{
		#region public constants

		/// <summary>
		/// 动态类所有生成的类的类型属性。
		/// </summary>
		public const TypeAttributes 
			CLASS_ATTRIBUTES = TypeAttributes.Public | TypeAttributes.Serializable | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit;
		/// <summary>
		/// 动态类所有生成的枚举类的类型属性。
		/// </summary>
		public const TypeAttributes 
			ENUM_ATTRIBUTES = TypeAttributes.Public;
		/// <summary>
		/// 动态类所有生成的接口的类型属性。
		/// </summary>
		public const TypeAttributes 
			INTERFACE_ATTRIBUTES = TypeAttributes.Public | TypeAttributes.ClassSemanticsMask | TypeAttributes.Abstract | TypeAttributes.AutoClass;


		/// <summary>
		/// 动态类所有生成的字段的属性。
		/// </summary>
		public const FieldAttributes 
			FIELD_ATTRIBUTES = FieldAttributes.Private;
		/// <summary>
		/// 动态类所有生成的方法的属性。
		/// </summary>
		public const MethodAttributes 
			METHOD_ATTRIBUTES = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask;
        /// <summary>
        /// 定义动态接口需要实现的方法属性
        /// </summary>
        public const MethodAttributes
            INTERFACE_METHOD_ATTRIBUTES= MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask | MethodAttributes.Abstract;
        /// <summary>
        /// 动态类所有生成的构造函数的属性。
        /// </summary>
		public const MethodAttributes
			CTOR_ATTRIBUTES = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName;

		/// <summary>
		/// 动态类所有生成的属性属性。
		/// </summary>
		public const PropertyAttributes 
			PROPERTY_ATTRIBUTES = PropertyAttributes.None;
		/// <summary>
		/// 动态类所有生成的属性相关方法的属性。
		/// </summary>
		public const MethodAttributes
			PROPERTY_METHOD_ATTRIBUTES = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask | MethodAttributes.SpecialName;

		#endregion

		/// <summary>
		/// Module builder that receives the factory types defined by
		/// GetUninitializedTypeFactoryType.
		/// </summary>
		ModuleBuilder _modBuilder;
		/// <summary>
		/// 获取当前动态类型的IL模块建造者对象。
		/// </summary>
		public ModuleBuilder ModBuilder
		{
			get { return _modBuilder; }
		}

		/// <summary>
		/// Kept so that subclasses can reach the assembly through AsmBuilder.
		/// </summary>
		AssemblyBuilder _asmBuilder;
		/// <summary>
		/// 获取当前动态类型的IL程序集建造者对象。
		/// </summary>
		public AssemblyBuilder AsmBuilder
		{
			get { return _asmBuilder; }
		}

		/// <summary>
		/// 构造 <see cref="DynamicTypeGenerator"/> 的新实例。
		/// </summary>
		/// <param name="asmBuilder"></param>
		/// <param name="modBuilder"></param>
		protected DynamicTypeGenerator(AssemblyBuilder asmBuilder, ModuleBuilder modBuilder)
		{
			// The builders come from the assembly generator's GetTypeGenerator, so this generator
			// and that generator share one module.
			_asmBuilder = asmBuilder;
			_modBuilder = modBuilder;
		}

		/// <summary>
		/// 根据指定的键获取对应的动态类型。
		/// </summary>
		/// <param name="key">动态类型相关联的键。</param>
		/// <param name="types">获得的动态类型数组。</param>
		/// <returns>是否获得了动态类型。</returns>
		protected internal abstract bool GetTypes(object key, out Type[] types);

		#region Type Generation

        /// <summary>
        /// 根据指定的被产生的类型和其构造函数的参数类型的数组来产生相应的工厂动态类型。
        /// </summary>
        /// <param name="rawType">被产生工厂动态类型实例的类型。</param>
        /// <param name="parameterTypes">被产生工厂动态类型实例的构造函数的参数类型的数组。</param>
        /// <returns>此工厂动态类型。</returns>
		internal Type GetFactoryType(Type rawType, Type[] parameterTypes)
		{
		    // The order matters. The type builder is defined first, then its method, and
		    // CreateType comes last, because a baked type accepts no new members.
		    TypeBuilder tbFactory = this.GetUninitializedTypeFactoryType(rawType);

			this.CreateCreateInstanceMethod(rawType, tbFactory, parameterTypes);
			// The baked type is what DynamicObjectFactory passes to Activator.CreateInstance, so
			// it needs a public parameterless constructor. It gets the default one because no
			// constructor is defined.
			return tbFactory.CreateType();
		}

        /// <summary>
        /// 为指定的工厂类型从工厂基类中重写CreateInstance方法。
        /// </summary>
        /// <param name="dynamicType">被产生工厂动态类型实例的类型。</param>
        /// <param name="factoryType">工厂类型的类型创建者。</param>
        /// <param name="parameterTypes">被产生工厂动态类型实例的构造函数的参数类型的数组。</param>
		private void CreateCreateInstanceMethod(Type dynamicType, TypeBuilder factoryType, Type[] parameterTypes)
		{
			// FamANDAssem plus Family makes the method public, and VtableLayoutMask is the
			// new-slot flag. A public, final, virtual, new-slot method named CreateInstance that
			// maps object[] to object implicitly implements the interface method by name and
			// signature.
			MethodBuilder mb = factoryType.DefineMethod("CreateInstance", METHOD_ATTRIBUTES, typeof(object), new Type[] { typeof(object[]) });
			// Position 1 is the first declared parameter, because argument 0 is the implicit this.
			mb.DefineParameter(1, ParameterAttributes.None, "args");
			
            // The signature is fixed here, and only the IL body is built by the virtual overload,
            // so subclasses can replace the body.
            this.CreateCreateInstanceMethod(dynamicType, parameterTypes, mb);
		}

        /// <summary>
        /// 为指定的工厂类型从工厂基类中重写CreateInstance方法。
        /// </summary>
        /// <param name="dynamicType">被产生工厂动态类型实例的类型。</param>
        /// <param name="parameterTypes">被产生工厂动态类型实例的构造函数的参数类型的数组。</param>
        /// <param name="methodBuilder">CreateInstance的方法建造者对象。</param>
		protected virtual void CreateCreateInstanceMethod(Type dynamicType, Type[] parameterTypes, MethodBuilder methodBuilder)
		{
			// This finds only a public instance constructor whose parameter types match
			// parameterTypes exactly and in the same order.
			ConstructorInfo ctorInfo = dynamicType.GetConstructor(parameterTypes);

			ILGenerator genCreateInstance = methodBuilder.GetILGenerator();

            genCreateInstance.Emit(OpCodes.Nop);

            // Each pass pushes one converted constructor argument. For {string, int}, the loop
            // emits args[0] castclass string, then args[1] unbox.any int.
            for (int i = 0; i < parameterTypes.Length; i++)
			{
                Type parameterType = parameterTypes[i];

                // Argument 1 is the args array, because argument 0 is the factory instance.
                genCreateInstance.Emit(OpCodes.Ldarg_1);
				genCreateInstance.Emit(OpCodes.Ldc_I4, i);
				// Ldelem_Ref reads the element as an object reference. A short array or a wrong
				// element type throws when CreateInstance runs, not here.
				genCreateInstance.Emit(OpCodes.Ldelem_Ref);
                UnboxOrCastClass(genCreateInstance, parameterType);
				
            }
			// Newobj pops the converted values in declaration order and pushes the new instance,
			// which Ret hands back as the object result.
			genCreateInstance.Emit(OpCodes.Newobj, ctorInfo);
			genCreateInstance.Emit(OpCodes.Ret);	
		}

        /// <summary>
        /// 根据指定的被产生动态类型定义并获得其对应的未初始化的工厂类型。
        /// </summary>
        /// <param name="dynamicType">被产生工厂动态类型实例的类型。</param>
        /// <returns>动态类型的未初始化工厂类型。</returns>
		private TypeBuilder GetUninitializedTypeFactoryType(Type dynamicType)
		{
			// The name is the dynamic type's full name plus "Factory", so "A.Order" becomes
			// "A.OrderFactory". DefineType rejects a name already in this module, so each dynamic
			// type can get its factory only once.
			return _modBuilder.DefineType(dynamicType.FullName + "Factory", CLASS_ATTRIBUTES, typeof(object), new Type[] { typeof(IDynamicFactory) });
		}

		#endregion

        #region common IL generation

        /// <summary>
        /// 根据指定的运行时的类型强制转换或拆箱指定的值。
        /// </summary>
        /// <param name="gen">强制转换方法内部IL生成器。</param>
        /// <param name="runtimeType">需要强制转换的类型。</param>
		protected static void UnboxOrCastClass(ILGenerator gen, Type runtimeType)
		{
            // Array elements are boxed. Value types therefore need Unbox_Any. Reference types need
            // Castclass, which lets null through and throws InvalidCastException on a mismatch.
            if (runtimeType.IsValueType)
                gen.Emit(OpCodes.Unbox_Any, runtimeType);
            else
            gen.Emit(OpCodes.Castclass, runtimeType);
		}

        /// <summary>
        /// 产生在方法内部加载此类型引用的IL代码指令。
        /// </summary>
        /// <param name="gen">强制转换方法内部IL生成器。</param>
		protected static void LoadThisRenerence(ILGenerator gen)
		{
			// In an instance method, argument 0 is the object itself.
			gen.Emit(OpCodes.Ldarg_0);
		}

        /// <summary>
        /// 产生在方法内部加载指定的局部变量的IL代码指令。
        /// </summary>
        /// <param name="gen">强制转换方法内部IL生成器。</param>
        /// <param name="local">需要加载的局部变量。</param>
		protected static void LoadLocalVariable(ILGenerator gen, LocalBuilder local)
		{
			// The long Ldloc form accepts any local index.
			gen.Emit(OpCodes.Ldloc, local);
		}

        /// <summary>
        /// 产生在方法内部加载指定的字段的IL代码指令。
        /// </summary>
        /// <param name="gen">强制转换方法内部IL生成器。</param>
        /// <param name="servicefield">需要加载的字段。</param>
		protected static void LoadField(ILGenerator gen, FieldInfo servicefield)
		{
			// Ldfld pops the object reference, so this is pushed first. This suits only instance
			// fields of the current object.
			gen.Emit(OpCodes.Ldarg_0);
			gen.Emit(OpCodes.Ldfld, servicefield);
		}

        /// <summary>
        /// 产生在方法内部储存指定的局部变量的IL代码指令。
        /// </summary>
        /// <param name="gen">强制转换方法内部IL生成器。</param>
        /// <param name="local">需要储存的局部变量。</param>
		protected static void StoreLocalVariable(ILGenerator gen, LocalBuilder local)
		{
			// The long Stloc form accepts any local index.
			gen.Emit(OpCodes.Stloc, local);
		}

        /// <summary>
        /// 产生在方法内部加载指定的参数建造者的IL代码指令。
        /// </summary>
        /// <param name="gen">强制转换方法内部IL生成器。</param>
        /// <param name="parameter">需要加载的参数建造者。</param>
		protected static void LoadParameter(ILGenerator gen, ParameterBuilder parameter)
		{
			// Position is used directly as the argument index, which lines up in instance methods
			// where index 0 is this.
			LoadParameter(gen, parameter.Position);
		}

        /// <summary>
        /// 产生在方法内部加载指定的参数位置的IL代码指令。
        /// </summary>
        /// <param name="gen">强制转换方法内部IL生成器。</param>
        /// <param name="position">需要加载的参数的位置</param>
		protected static void LoadParameter(ILGenerator gen, int position)
		{
			// Positions 1 to 3 have dedicated opcodes.
			switch (position)
			{
				case 1:
					gen.Emit(OpCodes.Ldarg_1);
					break;
				case 2:
					gen.Emit(OpCodes.Ldarg_2);
					break;
				case 3:
					gen.Emit(OpCodes.Ldarg_3);
					break;
				default:
					// Every other position, 0 included, uses the one-byte short form, so the
					// position must lie between 0 and 255. Position 5 emits ldarg.s 5.
					gen.Emit(OpCodes.Ldarg_S, (byte)position);
					break;
			}
		}

        /// <summary>
        /// 产生在方法内部储存到指定的参数建造者的IL代码指令。
        /// </summary>
        /// <param name="gen">强制转换方法内部IL生成器。</param>
        /// <param name="parameter">需要储存的参数建造者。</param>
		protected static void StoreParameter(ILGenerator gen, ParameterBuilder parameter)
		{
			StoreParameter(gen, parameter.Position);
		}

        /// <summary>
        /// 产生在方法内部储存到指定的参数位置的IL代码指令。
        /// </summary>
        /// <param name="gen">强制转换方法内部IL生成器。</param>
        /// <param name="position">需要储存的参数的位置。</param>
		protected static void StoreParameter(ILGenerator gen, int position)
		{
			// Starg_S is emitted for every position, so the same 0 to 255 byte range applies.
			gen.Emit(OpCodes.Starg_S, (byte)position);
		}

        #endregion

        /// <summary>
        /// 产生在方法内部加载指定的类型值的IL代码指令。
        /// </summary>
        /// <param name="gen">强制转换方法内部IL生成器。</param>
        /// <param name="runtimeType">需要加载的类型值。</param>
		protected static void BoxIfNeeded(ILGenerator gen, Type runtimeType)
		{
            // Value types are boxed so that they fit an object slot. Reference types get Castclass
            // instead of a box.
            if (runtimeType.IsValueType)
                gen.Emit(OpCodes.Box, runtimeType);
            else
                gen.Emit(OpCodes.Castclass, runtimeType);
		}

        /// <summary>
        /// 产生在方法内部加载指定的类型值的默认值的IL代码指令。
        /// </summary>
        /// <param name="getGen">强制转换方法内部IL生成器。</param>
        /// <param name="runtimeType">需要加载的类型值。</param>
        /// <param name="local">局部变量</param>
		protected static void GetTypeDefaultValue(ILGenerator getGen, Type runtimeType,LocalBuilder local)
		{
			// Pushes the default value of runtimeType. The local is used only for non-primitive
			// structs and must be declared with that type.
			if (runtimeType.IsValueType)
			{
                if (runtimeType.IsPrimitive)
                {
                    // Long, double and float need constants of their own width. Other primitives
                    // such as int or bool take the 32-bit zero.
                    if (runtimeType == typeof(long))
                        getGen.Emit(OpCodes.Ldc_I8, 0L);
                    else if (runtimeType == typeof(double))
                        getGen.Emit(OpCodes.Ldc_R8, 0d);
                    else if (runtimeType == typeof(float))
                        getGen.Emit(OpCodes.Ldc_R4, 0f);
                    else
                        getGen.Emit(OpCodes.Ldc_I4_0);
                }
                else
                {
                    // Ldloca and Initobj zero the local in place, then Ldloc pushes a copy. For
                    // DateTime, this pushes the all-zero value.
                    getGen.Emit(OpCodes.Ldloca, local);
                    getGen.Emit(OpCodes.Initobj, runtimeType);

                    getGen.Emit(OpCodes.Ldloc, local);
                }
			}
			else
				getGen.Emit(OpCodes.Ldnull);
		}
	}
}
