using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace UsefulBase.SerializationBase
{
	/// <summary>
	/// XmlSerializer round trip through text. The text is UTF-8 XML, as the callers write it to
	/// UTF-8 files.
	/// </summary>
	public static class XmlSerialization
	{
		/// <summary>
		/// One empty prefix and namespace, so that no xsi and xsd attributes are written.
		/// </summary>
		public static XmlSerializerNamespaces EmptyNamespaces
		{
			get
			{
				XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
				namespaces.Add(string.Empty, string.Empty);
				return namespaces;
			}
		}

		public static string Serialize<T>(T obj, XmlSerializerNamespaces namespaces)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = new UTF8Encoding(false);
			settings.Indent = true;
			using (MemoryStream stream = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(stream, settings))
				{
					serializer.Serialize(writer, obj, namespaces);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		/// <summary>
		/// Throws InvalidOperationException for text that is not a serialized T.
		/// </summary>
		public static T Deserialize<T>(string xml)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using (StringReader reader = new StringReader(xml))
			{
				return (T)serializer.Deserialize(reader);
			}
		}
	}
}
