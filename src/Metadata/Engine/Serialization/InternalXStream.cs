using XStream.Core;

namespace VALRELIO.Runtime.Metadata.Engine.Serialization
{
	/// <summary>
	/// 内部使用的 XStream，主要是为了能够访问到 Context，因为 XStream.Context 默认是 public 权限，而XStreamBase.Context 则为 protected 权限
	/// </summary>
	internal class InternalXStream : XStream.Core.XStream
	{
		/// <summary>
		/// Exposes the protected context so the serializer can set the encoding, indentation and
		/// converters.
		/// </summary>
		public IMarshalContext Context
		{
			get
			{
				return this.context;
			}
		}

	}
}
