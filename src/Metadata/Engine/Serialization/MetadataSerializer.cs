/*
 * Converts metadata objects to and from XML through one shared XStream instance, reached through
 * the lazily created Instance singleton. The constructor sets UTF-8 indented output, skips fields
 * marked with XStreamOmitFieldAttribute, and registers the aliases, sinks and converters from
 * SerializerRegisterInformations. Serialize and Deserialize pass the XML document through the
 * ChainServices sink chain, in order when writing and reversed when reading. Deserialize then
 * checks the result against the expected name and type. The remaining object methods call XStream
 * directly, with no sinks and no checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using XStream.Core;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Common.XStreamExtension;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Utils;
using VALRELIO.Runtime.MetadataEngine.Engine.Serialization;
namespace VALRELIO.Runtime.Metadata.Engine.Serialization
{
    /// <summary>
    /// 元数据序列化实现
    /// </summary>
    public class MetadataSerializer
    {
        #region ===== <<Fields>> =====

        /// <summary>
        /// 日志
        /// </summary>
         private static readonly IGTPLog _logger = VALRELIOLogManager.GetLogger<MetadataSerializer>();

        /// <summary>
        /// 实例
        /// </summary>
        private static MetadataSerializer _instance = null;

        /// <summary>
        /// xml序列化接口
        /// </summary>
        private InternalXStream _xstream;  
        #endregion

        internal InternalXStream XStream
        {
            get
            {
                return this._xstream;
            }
        }

        #region ===== <<Constructors>> =====

        private MetadataSerializer()
        {
			InternalXStream xs = new InternalXStream();
			xs.Context.Encoding = Encoding.UTF8;
			xs.Context.Indent = true;

            xs.AddIgnoreAttribute(typeof(XStreamOmitFieldAttribute));

			this._xstream = xs;

            // Initialize must run before InitSerializer, because InitSerializer reads
            // SerializerRegisterInformation.
            SerializerRegisterInformations.Initialize();
            InitSerializer();
        }
        /// <summary>
        /// 初始化序列化器
        /// </summary>
        private void InitSerializer()
        {
            InternalXStream xs = this._xstream;
            ISerializerRegisterInformation serializerInfo = SerializerRegisterInformations.SerializerRegisterInformation;
            
            // Each key becomes an alias for its type in the XML.
            foreach (KeyValuePair<string, Type> keyValue in serializerInfo.SerializeObjectTypes)
            {
                xs.Alias(keyValue.Key, keyValue.Value);
            }

            if (serializerInfo.SerializationSinks != null)
            {
                foreach (ISerializationSink sink in serializerInfo.SerializationSinks)
                {
                    // Sinks go into the process-wide ChainServices list; the singleton is built
                    // once, so these sinks are appended once.
                    ChainServices.AddSink(sink);
                }
            }

            // Converters must not be null, because Array.ForEach throws ArgumentNullException on a
            // null array.
            Array.ForEach(serializerInfo.Converters,
                delegate(IConverter converter)
                {
                    xs.Context.AddConverter(converter);
                });

        }
    #endregion

    #region ===== <<Public Proerties>> =====

    /// <summary>
    /// 获取唯一的实例
    /// </summary>
    /// <value></value>
    public static MetadataSerializer Instance
    {
        get
        {
            if (_instance == null)
            {
                // Double-checked creation, so at most one instance is built even when several
                // threads first read Instance together.
                lock (typeof(MetadataSerializer))
                {
                    if (_instance == null)
                    {
                        _instance = new MetadataSerializer();
                    }
                }
            }
            return _instance;
        }
    }
    #endregion

        #region ===== <<Public Methods>> =====

        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="rootObject">元数据根对象</param>
        /// <param name="stream">写入流对象</param>
        public void Serialize(IRootMetadataObject rootObject, Stream stream, IMetadataEngine engine)
        {
            XmlDocument doc = this._xstream.ToDocument(rootObject);
            // Sinks run in registration order and may change the document in place or assign a new
            // one to chain.Document; whatever chain.Document holds after the last sink is what
            // gets written to the stream.
            ISerializationChain chain = ChainServices.CreateSerializeChain(rootObject.ObjectType, rootObject.FullName, engine);
            chain.Document = doc;
            chain.InvokeSink();
            chain.Document.Save(stream);
        }

        #region >> Deserialize >>
        /// <summary>
        /// 反序列化
        /// </summary>
        /// <returns>MetadataPair</returns>
        public MetadataPair Deserialize(Stream stream, string metadataFullName, RootObjectType metadataType, IMetadataEngine engine)
        {
            object deserializedObject = null;
            XmlDocument doc = new XmlDocument();
            // With no resolver set, Load fetches no external DTDs or entities that the stream
            // refers to.
            doc.XmlResolver = null;
            try
            {
                doc.Load(stream);
                // Sinks run in the reverse of registration order, and XStream then builds the
                // object from chain.Document, which a sink may have replaced.
                ISerializationChain chain = ChainServices.CreateDeserializeChain(metadataType, metadataFullName, engine);
                chain.Document = doc;
                chain.InvokeSink();
                deserializedObject = this._xstream.FromDocument(chain.Document);
            }
            catch (Exception ex)
            {
                // Any failure while loading, running sinks or converting is rethrown as a
                // VALRELIOMetadataException with DESERIALIZE_METADATA_FAILURE, the full name and
                // the original message, and the original exception is kept as the inner exception.
                _logger.WriteTraceLog(LogLevel.ERROR, "反序列化元数据出错");
                throw new VALRELIOMetadataException(ex, MetadataErrorCode.DESERIALIZE_METADATA_FAILURE, metadataFullName, "==>" + ex.Message);
            }
            if (!(deserializedObject is IRootMetadataObject))
            {
                _logger.WriteTraceLog(LogLevel.ERROR, "元数据反序列化出错，反序列化得到的对象未实现IRootMetadataObject接口");
                throw new VALRELIOMetadataException(MetadataErrorCode.OBJECT_IS_NOT_ROOT_METADATA, deserializedObject.GetType().FullName);
            }
            IRootMetadataObject rootObject = deserializedObject as IRootMetadataObject;

            // The name check ignores case, so a document for "Sales.Order" loaded under
            // "sales.order" passes, but the root object type must match exactly; either mismatch
            // throws a plain Exception.
            if (!string.Equals(rootObject.FullName, metadataFullName, StringComparison.OrdinalIgnoreCase)
                || rootObject.ObjectType != metadataType)
            {
                _logger.WriteTraceLog(LogLevel.ERROR, string.Format("检查到元数据对象[{0}]的文件名和内容不匹配",metadataFullName));
                throw new Exception(string.Format("检查到元数据对象[{0}]的文件名和内容不匹配", metadataFullName));
            }

            // The pair holds doc as loaded and as changed in place by sinks; a different document
            // that a sink assigned to chain.Document is used only to build the object.
            return new MetadataPair(rootObject, doc);
        } 
        #endregion

        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="obj">待序列化的对象</param>
        /// <param name="stream">写入流对象</param>
        public void SerializeObject(object obj, Stream stream)
        {
            // Writes straight through XStream, without the sink chain.
            this._xstream.ToWriter(new StreamWriter(stream, Encoding.UTF8), obj);
        }

        /// <summary>
        /// xml反序列化
        /// </summary>
        /// <param name="stream"></param>
        /// <returns>反序列化得到的对象</returns>
        public object DeserializeObject(Stream stream)
        {
            return this._xstream.FromReader(new StreamReader(stream));
        }

        /// <summary>
        /// 将对象序列化为xml字符串
        /// </summary>
        /// <param name="obj">待序列化的对象</param>
        /// <returns>xml字符串</returns>
        /// 
        public string SerializeObject(object obj)
        {
            // A null object gives null instead of being passed to XStream;
            // SerializeObjectToDocument does the same.
            if (obj != null)
            {
                return this._xstream.ToXml(obj);
            }

            return null;
        }

        /// <summary>
        /// 将xml字符串反序列化为对象
        /// </summary>
        /// <param name="xml">xml字符串</param>
        /// <returns>反序列化得到的对象</returns>
        public object DeserializeObject(string xml)
        {
            return this._xstream.FromXml(xml);
        }

        public XmlDocument SerializeObjectToDocument(object obj)
        {
            if (obj != null)
            {
                return this._xstream.ToDocument(obj);
            }

            return null;
        }

        public object DeserializeObjectFromDocument(XmlDocument doc)
        {
            return this._xstream.FromDocument(doc);
        }

        #endregion
    }
}
