/*
 * Holds the process-wide ordered list of serialization sinks and creates the chains that run them.
 * Serialize chains walk the list in order. Deserialize chains walk a reversed copy, which
 * GetReverseList rebuilds only after AddSink or InsertSink has marked it dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.MetadataEngine.Engine.Serialization
{
	/// <summary>
	/// 序列化/反序列化链
	/// </summary>
	internal static class ChainServices
	{
		private static List<ISerializationSink> _sinkList;
		private static List<ISerializationSink> _reverseSinkList;
		private static bool _isDirty;

		static ChainServices()
		{
			_sinkList = new List<ISerializationSink>();
			_reverseSinkList = new List<ISerializationSink>();
		}

		/// <summary>
		/// 添加 SerializationSink 到序列化链的末尾
		/// </summary>
		/// <param name="sink"></param>
		public static void AddSink(ISerializationSink sink)
		{
			_sinkList.Add(sink);
			_isDirty = true;
		}

		/// <summary>
		/// 添加 SerializationSink 到指定的位置
		/// </summary>
		/// <param name="position"></param>
		/// <param name="sink"></param>
		public static void InsertSink(int position, ISerializationSink sink)
		{
			_sinkList.Insert(position, sink);
			_isDirty = true;
		}

		/// <summary>
		/// 插入 SerializationSink 到指定的位置
		/// </summary>
		/// <param name="baseSink"></param>
		/// <param name="targetSink"></param>
		/// <param name="before">
		/// 是在 <paramref name="baseSink"/> 对象的前面插入吗？
		/// true 表示在 <paramref name="baseSink"/> 前面插入，false 表示在<paramref name="baseSink"/> 后面插入
		/// </param>
		/// <returns>插入对象的索引</returns>
		public static int InsertSink(ISerializationSink baseSink, ISerializationSink targetSink, bool before)
		{
			// With sinks [A, B, C], base B and before false give pos 1 and then 2, so X is
			// inserted to give [A, B, X, C] and 2 is returned. Base C and before false give pos 3,
			// equal to Count, so X is appended and 3 is returned. A null or unlisted base appends
			// X and returns Count - 1.
			bool appendAtEnd = (baseSink == null);

			int pos = 0;
			if (!appendAtEnd)
			{
				pos = _sinkList.IndexOf(baseSink);
				appendAtEnd = (pos < 0);
			}

			if (appendAtEnd)
			{
				AddSink(targetSink);
				return _sinkList.Count - 1;
			}

			if (!before) 
				pos++;

			if (pos == _sinkList.Count)
			{
				AddSink(targetSink);
			}
			else
			{
				InsertSink(pos, targetSink);
			}

			return pos;
		}

		internal static SerializeChain CreateSerializeChain(RootObjectType rootObjectType, string fullName, IMetadataEngine engine)
		{
			// Enumerates the live list, so a sink added while this chain is still running makes
			// the next MoveNext throw InvalidOperationException.
			return new SerializeChain(_sinkList.GetEnumerator(), rootObjectType, fullName, engine);
		}

		internal static DeserializeChain CreateDeserializeChain(RootObjectType rootObjectType, string fullName, IMetadataEngine engine)
		{
			IList<ISerializationSink> reverseList = GetReverseList();
			return new DeserializeChain(reverseList.GetEnumerator(), rootObjectType, fullName, engine);
		}

		private static IList<ISerializationSink> GetReverseList()
		{
			if (_isDirty)
			{
				lock (_sinkList)
				{
					// Checked again inside the lock, so only one thread rebuilds the reversed
					// copy.
					if (_isDirty)
					{
						_reverseSinkList.Clear();
						_reverseSinkList.AddRange(_sinkList.Reverse<ISerializationSink>());
						_isDirty = false;
					}
				}
			}

			return _reverseSinkList;
		}
	}
}
