/*
 * Declares a container of root metadata objects keyed by full name, with lookup, refresh, and
 * listing or visiting of all objects or only those of one RootObjectType.
 */
using System.Xml;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine.Containers
{
	public interface IMetadataContainer : IMetadataEngineAware
	{
		bool HasObject(string fullName);
		IRootMetadataObject GetObject(string fullName);

		void RefreshObject(string fullName);
		void Refresh();

		string[] GetFullNames();
		string[] GetFullNames(RootObjectType objectType);
		void VisitObjects(MetadataVisitAction visitAction);
		/// <summary>
		/// Overload restricts the visit to objects of the given RootObjectType.
		/// </summary>
		void VisitObjects(MetadataVisitAction visitAction, RootObjectType objectType);
		XmlDocument GetObjectDocument(string fullName);
	}
}
