using System;
using System.IO;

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
		public static void SerializeToFile(object value, string path, TubeXmlSerializeType serializeType, string rootName, Version version, FileOptions fileOptions)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}
	}

	public static class CustomXmlDeserializer
	{
		public static T DeserializeTypeFile<T>(string path, TubeXmlDeserializeType deserializeType)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}
	}
}
