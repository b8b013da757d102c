/*
 * Runs each sink's Serialize against this chain, in the order of the enumerator it is given, which
 * ChainServices takes from its sink list in registration order.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.MetadataEngine.Engine.Serialization
{
	/// <summary>
	/// 序列化调用链
	/// </summary>
	internal class SerializeChain : SerializationChain
	{
		private IEnumerator<ISerializationSink> _sinkEnumerator;

		public SerializeChain(IEnumerator<ISerializationSink> sinkEnumerator, RootObjectType rootObjectType, string fullName, IMetadataEngine engine)
			: base(rootObjectType, fullName, engine)
		{
			this._sinkEnumerator = sinkEnumerator;
			// Rewound at construction so InvokeSink starts from the first sink; Reset rewinds it
			// again for another run.
			sinkEnumerator.Reset();
		}

		public override void Reset()
		{
			this._sinkEnumerator.Reset();
		}

		protected override void InvokeSink()
		{
			while (_sinkEnumerator.MoveNext())
			{
				ISerializationSink sink = _sinkEnumerator.Current;
				sink.Serialize(this);
			}
		}
	}
}
