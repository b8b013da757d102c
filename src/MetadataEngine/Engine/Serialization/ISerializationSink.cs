namespace VALRELIO.Runtime.MetadataEngine.Engine.Serialization
{
	/// <summary>
	/// 序列化执行者
	/// </summary>
	public interface ISerializationSink
	{
		/// <summary>
		/// 序列化
		/// </summary>
		void Serialize(ISerializationChain chain);
		/// <summary>
		/// 反序列化
		/// </summary>
		void Deserialize(ISerializationChain chain);
	}
}
