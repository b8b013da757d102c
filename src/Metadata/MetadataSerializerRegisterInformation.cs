/*
 * Serializer registration that maps the alias "metadata" to RootMetadataObject. It provides no
 * converters or serialization sinks and returns a null model tree manager.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.ModelTree;
using VALRELIO.Runtime.Metadata.Utils;
using VALRELIO.Runtime.MetadataEngine.Engine.Serialization;
using XStream.Core;

namespace VALRELIO.Runtime.Metadata
{
	/// <summary>
	/// 元数据序列化注册信息：根元数据对象以别名 "metadata" 序列化；没有序列化执行者、转换器和模型树管理器。
	/// </summary>
	public class MetadataSerializerRegisterInformation : ISerializerRegisterInformation
	{
		/// <summary>
		/// One shared dictionary instance is returned on every read, so entries added by a caller
		/// persist.
		/// </summary>
		private readonly IDictionary<string, Type> _serializeObjectTypes = new Dictionary<string, Type>
		{
			{ "metadata", typeof(RootMetadataObject) }
		};

		public IConverter[] Converters
		{
			// A new empty array is returned on each read.
			get { return new IConverter[0]; }
		}

		public ISerializationSink[] SerializationSinks
		{
			get { return new ISerializationSink[0]; }
		}

		public IDictionary<string, Type> SerializeObjectTypes
		{
			get { return _serializeObjectTypes; }
		}

		public IModelTreeManager ModelTreeManager
		{
			get { return null; }
		}
	}
}
