using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace TubeStorage.Xml
{
	public enum TubeXmlSerializeType
	{
		ToFile
	}

	public enum TubeXmlDeserializeType
	{
		FromFile,
		FromItemFile
	}

	/// <summary>
	/// Selects the members that the serializer writes of a class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class CustomXmlSerializationOptionsAttribute : Attribute
	{
		public readonly bool PrivateFields;
		public readonly bool PublicFields;
		public readonly bool PublicProperties;

		public CustomXmlSerializationOptionsAttribute(bool privateFields, bool publicFields, bool publicProperties)
		{
			PrivateFields = privateFields;
			PublicFields = publicFields;
			PublicProperties = publicProperties;
		}
	}

	public static class CustomXmlSerializer
	{
		private static readonly ConcurrentDictionary<Tuple<Type, string>, XmlSerializer> Serializers = new ConcurrentDictionary<Tuple<Type, string>, XmlSerializer>();

		/// <summary>
		/// One serializer per type and root name: each new XmlSerializer with a root attribute loads an assembly of its own.
		/// </summary>
		internal static XmlSerializer Serializer(Type type, string rootName)
		{
			return Serializers.GetOrAdd(Tuple.Create(type, rootName), key => new XmlSerializer(key.Item1, new XmlRootAttribute(key.Item2)));
		}

		/// <summary>
		/// Writes value with XmlSerializer under the given root name; the version goes into a comment before the root.
		/// </summary>
		public static void SerializeToFile(object value, string path, TubeXmlSerializeType serializeType, string rootName, Version version, FileOptions fileOptions)
		{
			using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, fileOptions))
			using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true }))
			{
				writer.WriteStartDocument();
				writer.WriteComment(" version " + version + " ");
				Serializer(value.GetType(), rootName).Serialize(writer, value);
			}
		}
	}

	public static class CustomXmlDeserializer
	{
		/// <summary>
		/// Reads a file that SerializeToFile wrote; the root name is the file's own (RollTicket for item files).
		/// </summary>
		public static T DeserializeTypeFile<T>(string path, TubeXmlDeserializeType deserializeType)
		{
			using (XmlReader reader = XmlReader.Create(path))
			{
				reader.MoveToContent();
				return (T)CustomXmlSerializer.Serializer(typeof(T), reader.LocalName).Deserialize(reader);
			}
		}
	}
}
