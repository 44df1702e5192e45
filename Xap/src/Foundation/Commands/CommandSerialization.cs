/*
 * Extension methods store a command's fields as the attributes of one XML element and read them
 * back. Both directions use reflection to collect each public property whose type derives from
 * FieldBase, pairing the property name with the field object it returns. Writing stores each
 * field's ToString(false) text under its property name. Reading passes each attribute whose name
 * matches a property to that field's Parse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Reflection;
using Xap.Foundation.Commands.Fields;


namespace Xap.Foundation.Commands
{
	public static class CommandSerialization
	{
		private class SerializableFieldInfo
		{
			public string Name { get; set; }
			public FieldBase Field { get; set; }

			public SerializableFieldInfo(string name, FieldBase field)
			{
				this.Name = name;
				this.Field = field;
			}
		}

		public static void SerializeToXml(this XapCommand command, string elementName, XmlWriter writer)
		{
			List<SerializableFieldInfo> si = GetSerializableFieldObjects(command);
			writer.WriteStartElement(elementName);
			foreach (SerializableFieldInfo s in si)
			{
				writer.WriteAttributeString(s.Name, s.Field.ToString(false));
			}
			writer.WriteEndElement();
		}

		public static bool DeserializeFromXml(this XapCommand command, XmlReader reader)
		{
			// A reader that has not started reads one node first. If the node it reaches is not an
			// element, such as an XML declaration, nothing is parsed and false is returned.
			if (reader.NodeType == XmlNodeType.None)
				reader.Read();

			if (reader.NodeType == XmlNodeType.Element)
			{
				Dictionary<string, SerializableFieldInfo> fields = GetSerializableFieldObjects(command).ToDictionary(p => p.Name);
				// If here, reader.NodeType is XmlNodeType.Element
				// See if command has properties with name of attributes
				if (reader.MoveToFirstAttribute())
				{
					do
					{
						// Attributes that name no field property are ignored, and fields with no
						// matching attribute keep their current values.
						if (fields.ContainsKey(reader.LocalName))
						{
							fields[reader.LocalName].Field.Parse(reader.Value);
						}
					} while (reader.MoveToNextAttribute());
				}
				return true;
			}
			return false;
		}

		private static List<SerializableFieldInfo> GetSerializableFieldObjects(XapCommand command)
		{
			List<SerializableFieldInfo> fields = new List<SerializableFieldInfo>();
			foreach (PropertyInfo pi in command.GetType().GetProperties())
			{
				if (typeof(FieldBase).IsAssignableFrom(pi.PropertyType))
					fields.Add(new SerializableFieldInfo(pi.Name, (FieldBase)pi.GetValue(command, null)));
			}
			return fields;
		}
	}
}
