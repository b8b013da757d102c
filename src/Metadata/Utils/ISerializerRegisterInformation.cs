using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.ModelTree;
using VALRELIO.Runtime.MetadataEngine.Engine;
using VALRELIO.Runtime.MetadataEngine.Engine.Serialization;
using XStream.Core;

namespace VALRELIO.Runtime.Metadata.Utils
{
	/// <summary>
	/// Xml 序列化注册信息
	/// </summary>
	public interface ISerializerRegisterInformation
	{
		/// <summary>
		/// 转换器
		/// </summary>
		IConverter[] Converters { get; }
		/// <summary>
		/// 序列化执行链
		/// </summary>
		ISerializationSink[] SerializationSinks { get; }
		/// <summary>
		/// 序列化类型
		/// </summary>
		IDictionary<string, Type> SerializeObjectTypes { get; }
        /// <summary>
        /// 树节点管理
        /// </summary>
        IModelTreeManager ModelTreeManager { get; }
	}
}
