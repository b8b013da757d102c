// Stand-in for XStream.NET's XStream.Core (not part of this code): turns an object graph into XML
// by its fields and back, with only the members this runtime calls. Written for this runtime from
// its callers: an element per field named after the field; "class" gives the runtime type where it
// differs from the declared one; "null" marks a null item; an object met twice is written once
// and later met as reference="id".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace XStream.Core
{
    /// <summary>
    /// Writes and reads the values of the types it can convert.
    /// </summary>
    public interface IConverter
    {
        bool CanConvert(Type type);
        void ToXml(object value, XmlElement element);
        object FromXml(XmlElement element, Type type);
    }

    public interface IMarshalContext
    {
        Encoding Encoding { get; set; }
        bool Indent { get; set; }
        void AddConverter(IConverter converter);
    }

    public class XStream
    {
        private const BindingFlags FIELD_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        protected IMarshalContext context = new MarshalContext();
        private readonly Dictionary<string, Type> _aliasTypes = new Dictionary<string, Type>();
        private readonly Dictionary<Type, string> _typeAliases = new Dictionary<Type, string>();
        private readonly List<Type> _ignoreAttributes = new List<Type>();

        public void Alias(string name, Type type)
        {
            _aliasTypes[name] = type;
            _typeAliases[type] = name;
        }

        /// <summary>
        /// Fields carrying this attribute are left out.
        /// </summary>
        public void AddIgnoreAttribute(Type attributeType)
        {
            _ignoreAttributes.Add(attributeType);
        }

        public string ToXml(object obj)
        {
            XmlDocument doc = new XmlDocument();
            string alias = null;
            Type type = obj == null ? typeof(object) : obj.GetType();
            XmlElement root = doc.CreateElement(_typeAliases.TryGetValue(type, out alias) ? alias : "object");
            doc.AppendChild(root);
            new Writer(this).Write(root, obj, alias != null ? type : typeof(object));

            StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
            XmlWriterSettings settings = new XmlWriterSettings { Indent = context.Indent, OmitXmlDeclaration = true };
            using (XmlWriter writer = XmlWriter.Create(text, settings))
            {
                doc.Save(writer);
            }
            return text.ToString();
        }

        public void ToWriter(TextWriter writer, object obj)
        {
            writer.WriteLine("<?xml version=\"1.0\" encoding=\"" + context.Encoding.WebName + "\"?>");
            writer.Write(ToXml(obj));
            writer.Flush();
        }

        public object FromXml(string xml)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            doc.LoadXml(xml);
            return FromDocumentElement(doc.DocumentElement);
        }

        public object FromReader(TextReader reader)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            doc.Load(reader);
            return FromDocumentElement(doc.DocumentElement);
        }

        private object FromDocumentElement(XmlElement root)
        {
            Type type;
            return new Reader(this).Read(root, _aliasTypes.TryGetValue(root.Name, out type) ? type : typeof(object));
        }

        private IConverter FindConverter(Type type)
        {
            return ((MarshalContext)context).Converters.Find(converter => converter.CanConvert(type));
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan);
        }

        /// <summary>
        /// The element type of an array, or the type argument of a generic list or dictionary part.
        /// </summary>
        private static Type ItemType(Type type, int argument)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            Type[] arguments = type.IsGenericType ? type.GetGenericArguments() : Type.EmptyTypes;
            return arguments.Length > argument ? arguments[argument] : typeof(object);
        }

        private List<FieldInfo> GetFields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(FIELD_FLAGS))
                {
                    if (!_ignoreAttributes.Exists(attribute => field.IsDefined(attribute, true)))
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        private string TypeName(Type type)
        {
            string alias;
            if (_typeAliases.TryGetValue(type, out alias))
            {
                return alias;
            }
            return type.Assembly == typeof(object).Assembly ? type.FullName : type.AssemblyQualifiedName;
        }

        private Type ResolveType(string name)
        {
            Type type;
            return _aliasTypes.TryGetValue(name, out type) ? type : Type.GetType(name, true);
        }

        private class Writer
        {
            private readonly XStream _xstream;
            private readonly Dictionary<object, XmlElement> _written = new Dictionary<object, XmlElement>(new ReferenceComparer());
            private int _lastId;

            public Writer(XStream xstream)
            {
                _xstream = xstream;
            }

            public void Write(XmlElement element, object value, Type declaredType)
            {
                if (value == null)
                {
                    element.SetAttribute("null", "true");
                    return;
                }
                Type type = value.GetType();
                if (!type.IsValueType && type != typeof(string))
                {
                    XmlElement first;
                    if (_written.TryGetValue(value, out first))
                    {
                        if (!first.HasAttribute("id"))
                        {
                            first.SetAttribute("id", (++_lastId).ToString(CultureInfo.InvariantCulture));
                        }
                        element.SetAttribute("reference", first.GetAttribute("id"));
                        return;
                    }
                    _written.Add(value, element);
                }
                if (type != (Nullable.GetUnderlyingType(declaredType) ?? declaredType))
                {
                    element.SetAttribute("class", _xstream.TypeName(type));
                }

                IConverter converter = _xstream.FindConverter(type);
                if (converter != null)
                {
                    converter.ToXml(value, element);
                }
                else if (IsSimple(type))
                {
                    element.InnerText = type == typeof(DateTime)
                        ? XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind)
                        : Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                else if (value is IDictionary)
                {
                    foreach (DictionaryEntry entry in (IDictionary)value)
                    {
                        XmlElement entryElement = AddChild(element, "entry");
                        Write(AddChild(entryElement, "key"), entry.Key, ItemType(type, 0));
                        Write(AddChild(entryElement, "value"), entry.Value, ItemType(type, 1));
                    }
                }
                else if (value is IList)
                {
                    foreach (object item in (IList)value)
                    {
                        Write(AddChild(element, "item"), item, ItemType(type, 0));
                    }
                }
                else
                {
                    foreach (FieldInfo field in _xstream.GetFields(type))
                    {
                        object fieldValue = field.GetValue(value);
                        if (fieldValue != null)
                        {
                            Write(AddChild(element, XmlConvert.EncodeLocalName(field.Name)), fieldValue, field.FieldType);
                        }
                    }
                }
            }

            private static XmlElement AddChild(XmlElement parent, string name)
            {
                return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
            }
        }

        private class Reader
        {
            private readonly XStream _xstream;
            private readonly Dictionary<string, object> _read = new Dictionary<string, object>();

            public Reader(XStream xstream)
            {
                _xstream = xstream;
            }

            public object Read(XmlElement element, Type declaredType)
            {
                if (element.HasAttribute("null"))
                {
                    return null;
                }
                if (element.HasAttribute("reference"))
                {
                    return _read[element.GetAttribute("reference")];
                }
                Type type = element.HasAttribute("class")
                    ? _xstream.ResolveType(element.GetAttribute("class"))
                    : (Nullable.GetUnderlyingType(declaredType) ?? declaredType);

                IConverter converter = _xstream.FindConverter(type);
                if (converter != null)
                {
                    return Remember(element, converter.FromXml(element, type));
                }
                if (IsSimple(type))
                {
                    return Parse(element.InnerText, type);
                }

                List<XmlElement> children = new List<XmlElement>();
                foreach (XmlNode node in element.ChildNodes)
                {
                    if (node is XmlElement)
                    {
                        children.Add((XmlElement)node);
                    }
                }

                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(type.GetElementType(), children.Count);
                    Remember(element, array);
                    for (int i = 0; i < children.Count; i++)
                    {
                        array.SetValue(Read(children[i], type.GetElementType()), i);
                    }
                    return array;
                }
                if (typeof(IDictionary).IsAssignableFrom(type))
                {
                    IDictionary dictionary = (IDictionary)Remember(element, Activator.CreateInstance(type, true));
                    foreach (XmlElement entry in children)
                    {
                        dictionary.Add(Read(entry["key"], ItemType(type, 0)), Read(entry["value"], ItemType(type, 1)));
                    }
                    return dictionary;
                }
                if (typeof(IList).IsAssignableFrom(type))
                {
                    IList list = (IList)Remember(element, Activator.CreateInstance(type, true));
                    foreach (XmlElement item in children)
                    {
                        list.Add(Read(item, ItemType(type, 0)));
                    }
                    return list;
                }

                object obj = Remember(element, FormatterServices.GetUninitializedObject(type));
                List<FieldInfo> fields = _xstream.GetFields(type);
                foreach (XmlElement child in children)
                {
                    string name = XmlConvert.DecodeName(child.LocalName);
                    FieldInfo field = fields.Find(f => f.Name == name);
                    if (field == null)
                    {
                        throw new SerializationException(string.Format("Type {0} has no field {1}", type.FullName, name));
                    }
                    field.SetValue(obj, Read(child, field.FieldType));
                }
                return obj;
            }

            private object Remember(XmlElement element, object obj)
            {
                if (element.HasAttribute("id"))
                {
                    _read[element.GetAttribute("id")] = obj;
                }
                return obj;
            }

            private static object Parse(string text, Type type)
            {
                if (type.IsEnum)
                {
                    return Enum.Parse(type, text);
                }
                if (type == typeof(DateTime))
                {
                    return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
                }
                if (type == typeof(Guid))
                {
                    return new Guid(text);
                }
                if (type == typeof(TimeSpan))
                {
                    return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                }
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
        }

        private class MarshalContext : IMarshalContext
        {
            public readonly List<IConverter> Converters = new List<IConverter>();

            public Encoding Encoding { get; set; } = Encoding.UTF8;

            public bool Indent { get; set; }

            public void AddConverter(IConverter converter)
            {
                Converters.Add(converter);
            }
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
