using System;

namespace VALRELIO.Runtime.Metadata.Engine.Serialization
{
	/// <summary>
	/// 用于序列化的时候，标记需要忽略的字段成员
	/// </summary>
	[AttributeUsage(AttributeTargets.Field,
		AllowMultiple = false, Inherited =false)]
	public class XStreamOmitFieldAttribute : Attribute
	{
	}
}
