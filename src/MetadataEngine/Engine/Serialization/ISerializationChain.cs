using System.Xml;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.MetadataEngine.Engine.Serialization
{
	/// <summary>
	/// 序列化链
	/// </summary>
	public interface ISerializationChain
	{
		/// <summary>
		/// 操作的XmlDocument
		/// </summary>
		XmlDocument Document { get; set; }
		/// <summary>
		/// 元数据类型
		/// </summary>
		RootObjectType RootObjectType { get; }
		/// <summary>
		/// 元数据引擎
		/// </summary>
		IMetadataEngine Engine { get; }
		/// <summary>
		/// 元数据完整名称
		/// </summary>
		string FullName { get; }
		/// <summary>
		/// 激活下一个执行者
		/// </summary>
		void InvokeSink();
	}
}
