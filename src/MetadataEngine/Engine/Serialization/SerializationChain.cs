/*
 * Base for serialize and deserialize chains, holding the document, full name, root type and engine
 * that each sink reads through ISerializationChain. The members are implemented explicitly, so
 * they can be reached only through that interface. The interface's InvokeSink forwards to the
 * protected abstract InvokeSink of the subclass, and Document stays null until a caller sets it.
 */
using System.Xml;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.MetadataEngine.Engine.Serialization
{
	/// <summary>
	/// 序列化、反序列化链的抽象基类
	/// </summary>
	internal abstract class SerializationChain : ISerializationChain
	{
		private XmlDocument _document;
		private string _fullName;
		private RootObjectType _rootObjectType;
		private IMetadataEngine _engine;

		protected SerializationChain(RootObjectType rootObjectType, string fullName, IMetadataEngine engine)
		{
			_rootObjectType = rootObjectType;
			_engine = engine;
			_fullName = fullName;
		}

		XmlDocument ISerializationChain.Document
		{
			get
			{
				return _document;
			}
			set
			{
				_document = value;
			}
		}

		string ISerializationChain.FullName
		{
			get
			{
				return _fullName;
			}
		}

		void ISerializationChain.InvokeSink()
		{
			InvokeSink();
		}

		RootObjectType ISerializationChain.RootObjectType
		{
			get
			{
				return _rootObjectType;
			}
		}

		IMetadataEngine ISerializationChain.Engine
		{
			get
			{
				return _engine;
			}
		}

		protected abstract void InvokeSink();

		/// <summary>
		/// 重置
		/// </summary>
		public abstract void Reset();
	}
}
