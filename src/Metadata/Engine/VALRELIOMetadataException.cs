using System;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Metadata.Engine
{
	/// <summary>
	/// 元数据异常类
	/// </summary>
	[Serializable]
	public class VALRELIOMetadataException : VALRELIORuntimeException
	{
		/// <summary>
		/// Reported as the error-code prefix for every metadata exception through ErrorCodePrefix.
		/// </summary>
		private const string PREFIX = "META";

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="errorCode"></param>
		public VALRELIOMetadataException(string errorCode)
			: base(errorCode, null)
		{
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="errorCode"></param>
		/// <param name="parameters"></param>
		public VALRELIOMetadataException(string errorCode, params object[] parameters)
			: base(errorCode, parameters)
		{
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="innerException"></param>
		/// <param name="errorCode"></param>
		public VALRELIOMetadataException(Exception innerException, string errorCode)
			: base(innerException, errorCode, null)
		{
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="innerException"></param>
		/// <param name="errorCode"></param>
		/// <param name="parameters"></param>
		public VALRELIOMetadataException(Exception innerException, string errorCode, params object[] parameters)
			: base(innerException, errorCode, parameters)
		{
		}

		/// <summary>
		/// 获取错误码前缀
		/// </summary>
		protected override string ErrorCodePrefix
		{
			get
			{
				return PREFIX;
			}
		}
	}
}
