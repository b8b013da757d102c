/*
 * Marks a class or enum with a single alias name, not inherited by subclasses; the constructor
 * sets the name and Alias can change it.
 */
using System;

namespace VALRELIO.Runtime.Metadata.Engine.Serialization
{
	/// <summary>
	/// XStream 的 Alias 属性，用于标注需要序列化的类名
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum,
		AllowMultiple = false, Inherited = false)]
	public class XStreamAliasAttribute : Attribute
	{	
		private string _alias;

		public string Alias
		{
			get { return _alias; }
			set { _alias = value; }
		}
		
		/// <param name="alias"></param>
		public XStreamAliasAttribute(string alias)
		{
			_alias = alias;
		}
	}
}
