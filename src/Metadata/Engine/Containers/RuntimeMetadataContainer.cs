/*
 * Caches root metadata objects that are loaded on demand from an IMetadataStorage, one
 * MetadataPair (object plus XML document) per full name. GetObject and GetObjectDocument both go
 * through GetMetadataPair. That method reads the cache first and, only on a miss, takes a lock on
 * the container, checks again and calls TryLoadObject to read from storage and index the result.
 * RefreshObject evicts one entry so the next read reloads it, while Refresh empties the cache and
 * asks the storage to reload. Name lists come straight from the storage, and the visit methods
 * load each listed object through the cache as they go.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Metadata.Engine.Serialization;
using VALRELIO.Runtime.Metadata.Engine.Storages;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine.Containers
{
	/// <summary>
	/// 运行时的元数据容器，持有整个运行时的元数据
	/// <remarks>
	/// <para>RuntimeMetadataContainer 默认使用 <see cref="RuntimeMetadataStorage" /> 作为元数据存取的具体实现。</para>
	/// <para>在引擎的实际管理中，会将本容器包裹为一个<see cref="CompositeMetadataContainer"/>，即元数据组件容器，然后加载引擎中</para>
	/// </remarks>
	/// </summary>
	internal class RuntimeMetadataContainer : AbstractMetadataContainer
	{
		#region ===== <<Fields>> =====

		/// <summary>
		/// Two indexes of loaded objects, one by full name and one by object type; every write to
		/// it in this class happens while the lock on this container is held.
		/// </summary>
		private MetadataContainerDictionary _dict;

		private IMetadataStorage _storage;

		private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<RuntimeMetadataContainer>();

		#endregion

		#region ===== <<Constructors>> =====

		public RuntimeMetadataContainer(IMetadataStorage storage)
		{
			_dict = new MetadataContainerDictionary(this);
			_storage = storage;
		}

		#endregion

		#region ===== <<Protected Properties>> =====

		/// <summary>
		/// 获取该容器对应的元数据存取形式的具体实现
		/// </summary>
		/// <remarks>作为 RuntimeMetadataEngine 的最终 "backend"</remarks>
		protected override IMetadataStorage Storage
		{
			get { return _storage; }
		}

		#endregion

		/// <summary>
		/// Called only from GetMetadataPair while the lock on this container is held. It returns
		/// null and caches nothing when the storage does not report the name through HasObject or
		/// returns no pair for it, so a later call tries the storage again.
		/// </summary>
		private MetadataPair TryLoadObject(string fullName)
		{
			logger.WriteTraceLog(LogLevel.DEBUG, string.Format("从Storage中加载元数据对象[{0}]", fullName));
			MetadataPair pair = null;
			IMetadataStorage storage = this.Storage;
			if (storage.HasObject(fullName))
			{
				pair = storage.GetObjectPair(fullName);
			}
			if (pair != null)
			{
				// The engine is set on the pair before AfterLoad runs, and the pair is indexed
				// only after AfterLoad returns, so if AfterLoad throws, nothing is cached.
				pair.SetEngine(Engine);
				pair.AfterLoad();
				_dict.AddToDict(pair);
			}
			return pair;
		}

		public override IRootMetadataObject GetObject(string fullName)
		{
			MetadataPair pair = GetMetadataPair(fullName);
			if (pair != null) {
				return pair.MetadataObject;
			}
			return null;
		}

		/// <summary>
		/// 获取键值对，方便 getObject 的写法
		/// </summary>
		/// <param name="fullName"></param>
		/// <returns></returns>
		private MetadataPair GetMetadataPair(string fullName)
		{
			MetadataPair pair;
			// Lock-free fast path for objects that are already loaded.
			if (_dict.RootObjectPairs.TryGetValue(fullName, out pair)) {
				return pair;
			}

			// Second lookup inside the lock, because two threads that miss together would
			// otherwise both load the same name, and the second AddToDict would throw on the
			// duplicate key.
			lock (this) {
				if (_dict.RootObjectPairs.TryGetValue(fullName, out pair)) {
					return pair;
				}
				pair = TryLoadObject(fullName);
			}
			return pair;
		}

		public override XmlDocument GetObjectDocument(string fullName)
		{
			MetadataPair pair = this.GetMetadataPair(fullName);
			if (pair != null)
			{
				return pair.Document;
			}
			return null;
		}

		/// <summary>
		/// Loads nothing: returns true if the name is cached, and otherwise asks the storage.
		/// </summary>
		public override bool HasObject(string fullName)
		{
			return _dict.RootObjectPairs.ContainsKey(fullName) || this.Storage.HasObject(fullName);
		}

		/// <summary>
		/// Evicts only the cached copy without reloading the storage, so the next GetObject for
		/// this name reads it from storage again; a name that is not cached is ignored.
		/// </summary>
		public override void RefreshObject(string fullName)
		{
			lock (this) {
				this._dict.RemoveFromDict(fullName);
			}
		}

		/// <summary>
		/// 直接从存储器中刷新元数据。清除容器中的所有元数据，并刷新 IMetadataStorage
		/// </summary>
		public override void Refresh()
		{
			// Clearing the cache and reloading the storage happen under the same lock that guards
			// loading, so a load in GetMetadataPair cannot run between the two steps.
			lock (this)
			{
				_dict.Clear();
				logger.WriteTraceLog(LogLevel.DEBUG, "已清除RuntimeMetadataContainer中所有的元数据对象");
				this.Storage.Reload();
			}
		}

		public override string[] GetFullNames()
		{
			return Storage.GetFullNames();
		}

		public override string[] GetFullNames(RootObjectType objectType)
		{
			return Storage.GetFullNames(objectType);
		}

		/// <summary>
		/// visitAction may set visitFinished to true to stop after the current object. Each name is
		/// loaded through GetObject, so a full visit leaves every loadable object cached; a name
		/// that loads as null is skipped without calling visitAction.
		/// </summary>
		public override void VisitObjects(MetadataVisitAction visitAction)
		{
			bool visitFinished = false;
			foreach (string fullName in GetFullNames()) {
				IRootMetadataObject obj = GetObject(fullName);
				if (obj != null) {
					visitAction(obj, ref visitFinished);
					if (visitFinished) {
						break;
					}
				}
			}
		}

		public override void VisitObjects(MetadataVisitAction visitAction, RootObjectType objectType)
		{
			bool visitFinished = false;
			foreach (string fullName in GetFullNames(objectType)) {
				IRootMetadataObject obj = GetObject(fullName);
				if (obj != null) {
					visitAction(obj, ref visitFinished);
					if (visitFinished)
						break;
				}
			}
		}

		/// <summary>
		/// Keeps the by-name and by-type indexes in step: AddToDict puts a pair in both,
		/// RemoveFromDict takes it out of both and Clear empties both.
		/// </summary>
		private class MetadataContainerDictionary
		{
			public IDictionary<string, MetadataPair> RootObjectPairs;
			public IDictionary<RootObjectType, IList<IRootMetadataObject>> ObjectsByType;

			private IGTPLog _logger;
			private RuntimeMetadataContainer _container;

			public MetadataContainerDictionary(RuntimeMetadataContainer container)
			{
				_container = container;
				_logger = logger;
				// Lookups ignore case, so "A.B" and "a.b" refer to one entry, which matches the
				// case-insensitive name check in MetadataSerializer.Deserialize.
				// Concurrent, so GetMetadataPair's unlocked read is safe while another thread adds.
				RootObjectPairs = new ConcurrentDictionary<string, MetadataPair>(StringComparer.OrdinalIgnoreCase);
				// One list of loaded objects per RootObjectType, kept sorted by the type key; the
				// list for a type is created when the first object of that type is added.
				ObjectsByType = new SortedList<RootObjectType, IList<IRootMetadataObject>>();
			}

			public void AddToDict(MetadataPair pair)
			{
				if (pair == null) {
					return;
				}
				IRootMetadataObject rootObject = pair.MetadataObject;
				// Keyed by the object's own FullName. ConcurrentDictionary's IDictionary Add
				// throws ArgumentException when that name, compared ignoring case, is already
				// present.
				RootObjectPairs.Add(rootObject.FullName, pair);
				IList<IRootMetadataObject> typeObjects;
				ObjectsByType.TryGetValue(rootObject.ObjectType, out typeObjects);
				if (typeObjects == null)
				{
					typeObjects = new List<IRootMetadataObject>();
					ObjectsByType.Add(rootObject.ObjectType, typeObjects);
				}
				// A duplicate in the type list is logged as a warning and not added again, so an
				// object appears at most once in its type list.
				if (typeObjects.Contains(rootObject)) {
					_logger.WriteTraceLog(LogLevel.WARN, string.Format("ObjectsByType字典中已存在要加入的元数据对象[{0}]", rootObject.FullName));
				}
				else {
					typeObjects.Add(rootObject);
				}
				_logger.WriteTraceLog(LogLevel.DEBUG, string.Format("元数据对象[{0}]加入到引擎中", rootObject.FullName));
			}

			public void AddToDict(IRootMetadataObject rootObject)
			{
				AddToDict(new MetadataPair(rootObject));
			}


			/// <summary>
			/// Returns the removed pair, or null when the name is not cached. The object is taken
			/// out of its type list before the name entry is removed, and a type list left empty
			/// stays in ObjectsByType.
			/// </summary>
			public MetadataPair RemoveFromDict(string fullName)
			{
				if (RootObjectPairs.ContainsKey(fullName))
				{
					MetadataPair metadataPair = RootObjectPairs[fullName];
					IList<IRootMetadataObject> typeObjects;
					IRootMetadataObject rootObject = metadataPair.MetadataObject;
					
					if (ObjectsByType.TryGetValue(rootObject.ObjectType, out typeObjects) && typeObjects != null && typeObjects.Count > 0) {
						typeObjects.Remove(rootObject);
					}
					RootObjectPairs.Remove(fullName);
					return metadataPair;
				}
				return null;
			}

			private Runtime.Metadata.Engine.Storages.RuntimeMetadataStorageInfo GetRuntimeMetadataStorageInfo(IRootMetadataObject rootObject)
			{
				return (Runtime.Metadata.Engine.Storages.RuntimeMetadataStorageInfo)_container.Storage.GetStorageInfo(rootObject.FullName);
			}

			public void Clear()
			{
				RootObjectPairs.Clear();
				ObjectsByType.Clear();
			}

			public string[] GetFullNames() {
				return _container.Storage.GetFullNames();
			}

		}
	}
}
