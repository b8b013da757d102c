/*
 * Pairs a root metadata object with its XML document, holding the document only through a
 * WeakReference so the garbage collector may reclaim it. Document returns the cached document
 * while it is alive; otherwise it rebuilds one from the object with the serializer's XStream and
 * caches that weakly. The remaining members forward to the metadata object.
 */
using System;
using System.Xml;
using VALRELIO.Runtime.Common.XStreamExtension;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine.Serialization
{
    public class MetadataPair
    {
        private IRootMetadataObject _metadataObject = null;
        private WeakReference _weakReference = null;

        public RootObjectType ObjectType
        {
            get { return _metadataObject.ObjectType; }
        }

        public string FullName
        {
            get { return _metadataObject.FullName; }
        }

        /// <summary>
        /// Only objects implementing IMetadataEngineAware receive the engine; others are left
        /// unchanged.
        /// </summary>
        public void SetEngine(IMetadataEngine engine)
        {
            if (_metadataObject is IMetadataEngineAware)
            {
                ((IMetadataEngineAware)_metadataObject).Engine = engine;
            }
        }

        public void AfterLoad()
        {
            _metadataObject.AfterLoad();
        }

        public MetadataPair(IRootMetadataObject metadataObject)
        {
            _metadataObject = metadataObject;
        }

        /// <summary>
        /// Seeds the cache with an existing document; the one-argument constructor leaves it empty,
        /// so the first Document read builds one.
        /// </summary>
        public MetadataPair(IRootMetadataObject metadataObject, XmlDocument doc)
        {
            _metadataObject = metadataObject;
            _weakReference = new WeakReference(doc);
        }

        public IRootMetadataObject MetadataObject
        {
            get
            {
                return _metadataObject;
            }
        }

        public XmlDocument Document
        {
            get
            {
                object target = null;

                // The IsAlive check is not atomic with reading Target. If the document is
                // collected in between, target is null and the document is rebuilt.
                if (_weakReference != null && _weakReference.IsAlive)
                {                    
                    target = _weakReference.Target;
                }
                if (target == null)
                {
                    lock (this)
                    {
                        if (_weakReference != null && _weakReference.IsAlive)
                        {
                            target = _weakReference.Target;
                        }

                        //从对象构建文档
                        IRootMetadataObject mdObj = _metadataObject;
                        // Without an object there is nothing to rebuild from, so Document returns
                        // null.
                        if (mdObj == null)
                        {
                            return null;
                        }

                        var doc = MetadataSerializer.Instance.XStream.ToDocument(mdObj);

                        // The new document is also held weakly; once Document returns, only the
                        // caller's reference keeps it alive.
                        _weakReference = new WeakReference(doc);

                        target = doc;
                    }
                }

                if (target != null)
                {
                    return (XmlDocument)target;
                }

                return null;
            }
        }
    }
}
