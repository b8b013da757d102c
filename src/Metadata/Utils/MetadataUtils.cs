/*
 * Owner-chain lookups for metadata objects, plus a holder that creates the serializer registration
 * object from a type name the first time the class is used.
 */
using System;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Utils
{
    public static class MetadataUtils
    {
        public static T GetParent<T>(this IOwnerAware aware)
        {
            return GetParent<T>(aware, null);
        }

        public static T GetParent<T>(this IOwnerAware aware, MetadataPredicate<T> predicate)
        {
            IOwnerAware current = aware;
            // The walk starts at the object itself, so that object is returned if it already
            // matches. Reaching a null owner ends the walk and returns null.
            while (!(current is T && (predicate == null || predicate((T)current))) && current != null)
            {
                current = current.Owner;
            }
            return (T)current;
        }

        public static object GetParent(this IOwnerAware aware, Type type)
        {
            IOwnerAware current = aware;
            // Matches any object assignable to the given type, subclasses included, and returns
            // null when nothing in the chain fits.
            while (current != null && !type.IsAssignableFrom(current.GetType()))
            {
                current = current.Owner;
            }
            return current;
        }
    }

    internal static class SerializerRegisterInformations
    {
        private static ISerializerRegisterInformation _serializerRegisterInformation;
        static SerializerRegisterInformations()
        {
            // The type is resolved by name when the class is first used, and one instance is
            // created with its parameterless constructor.
            string typeName = "VALRELIO.Runtime.Metadata.MetadataSerializerRegisterInformation, VALRELIO.Runtime.Metadata";
            Type type = RuntimeResolver.ResolveRuntimeType(typeName, true);
            _serializerRegisterInformation = (ISerializerRegisterInformation)Activator.CreateInstance(type);
        }
        /// <summary>
        /// The body is empty, but calling it still runs the static constructor if it has not run
        /// yet.
        /// </summary>
        internal static void Initialize()
        {
        }

        public static ISerializerRegisterInformation SerializerRegisterInformation
        {
            get
            {
                return _serializerRegisterInformation;
            }
            // Lets callers replace the instance created in the static constructor.
            set
            {
                _serializerRegisterInformation = value;
            }
        }
    }
}
