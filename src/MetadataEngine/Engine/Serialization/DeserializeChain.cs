/*
 * Runs each sink's Deserialize against this chain, in the order of the enumerator it is given,
 * which ChainServices supplies from the reversed sink list.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.MetadataEngine.Engine.Serialization
{
	/// <summary>
	/// 反序列化调用链
	/// </summary>
	internal class DeserializeChain : SerializationChain
	{
		private IEnumerator<ISerializationSink> _sinkEnumerator;

		public DeserializeChain(IEnumerator<ISerializationSink> sinkEnumerator, RootObjectType rootObjectType, string fullName, IMetadataEngine engine)
			: base(rootObjectType, fullName, engine)
		{
			this._sinkEnumerator = sinkEnumerator;
			sinkEnumerator.Reset();
		}

		public override void Reset()
		{
			this._sinkEnumerator.Reset();
		}

		protected override void InvokeSink()
		{
			// Continues from the enumerator's current position, so after a full run a second
			// InvokeSink calls nothing until Reset is called.
			while (_sinkEnumerator.MoveNext())
			{
				ISerializationSink sink = _sinkEnumerator.Current;
				sink.Deserialize(this);
			}
		}
	}
}
