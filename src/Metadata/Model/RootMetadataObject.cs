/*
 * Metadata root object that keeps every value in a plain field, so serialization works on fields.
 * FullName, ObjectPath and DesignMode are computed from other values, and ExtData is always null.
 * Owner and Engine are skipped by XStream, so after deserialization they stay null until assigned.
 */
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Engine.Serialization;

namespace VALRELIO.Runtime.Metadata.Model
{
	/// <summary>
	/// 根元数据对象，以字段保存其数据，元数据类型也是数据。
	/// 引擎和所有者不参与序列化。
	/// </summary>
	public class RootMetadataObject : IRootMetadataObject, IMetadataEngineAware
	{
		private string _name;
		private string _namespace;
		private string _sysVersion;
		private RootObjectType _objectType;
		private bool _isUserDefine;
		private bool _isInherited;
		private string _memberName;
		/// <summary>
		/// Marked to be skipped by XStream, so the owner is not written out and must be set again
		/// after loading.
		/// </summary>
		[XStreamOmitField]
		private IOwnerAware _owner;
		[XStreamOmitField]
		private IMetadataEngine _engine;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Namespace
		{
			get { return _namespace; }
			set { _namespace = value; }
		}

		/// <summary>
		/// 有命名空间时为 命名空间.名称，否则为名称
		/// </summary>
		public string FullName
		{
			// E.g. namespace "Sales" and name "Order" give "Sales.Order". A null or empty
			// namespace gives just "Order".
			get { return string.IsNullOrEmpty(_namespace) ? _name : _namespace + "." + _name; }
		}

		public string SysVersion
		{
			get { return _sysVersion; }
			set { _sysVersion = value; }
		}

		public RootObjectType ObjectType
		{
			get { return _objectType; }
			set { _objectType = value; }
		}

		public bool IsUserDefine
		{
			get { return _isUserDefine; }
			set { _isUserDefine = value; }
		}

		public bool IsInherited
		{
			get { return _isInherited; }
			set { _isInherited = value; }
		}

		public IMultilingualField Alias { get; set; }

		public IMultilingualField Description { get; set; }

		public IExtendDataList ExtData
		{
			// Always null; there is no backing field.
			get { return null; }
		}

		public IOwnerAware Owner
		{
			get { return _owner; }
			set { _owner = value; }
		}

		public string MemberName
		{
			get { return _memberName; }
			set { _memberName = value; }
		}

		public string ObjectPath
		{
			get { return FullName; }
		}

		public IMetadataEngine Engine
		{
			get { return _engine; }
			set { _engine = value; }
		}

		public bool DesignMode
		{
			// False while no engine is set; otherwise the engine's own DesignMode.
			get { return _engine != null && _engine.DesignMode; }
		}

		/// <summary>
		/// Empty hook that subclasses can override.
		/// </summary>
		public virtual void AfterLoad()
		{
		}
	}
}
