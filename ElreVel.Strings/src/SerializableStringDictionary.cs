/*
 * A string-to-string dictionary that XmlSerializer can round-trip: WriteXml emits one empty Pair
 * element per entry with Name and Value attributes, and ReadXml rebuilds the entries and also
 * consumes the enclosing element. Keys keep StringDictionary's case-insensitivity.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElreVel.Strings
{
  [Serializable]
  public class SerializableStringDictionary : StringDictionary, IXmlSerializable
  {
    public XmlSchema GetSchema() { return null; }

    public void ReadXml(XmlReader reader)
    {
      //Assumes you are in the outer element, which is read to its end
      string outer = reader.LocalName;
      // An empty outer element has no children, so step past it and leave the reader after it.
      if (reader.IsEmptyElement) { reader.Read(); return; }
      while (reader.Read())
        if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == outer)
        {
          reader.Read();
          return;
        }
        else
        {
          string key = reader["Name"];
          if (key == null) throw new FormatException();
          string value = reader["Value"];
          // The indexer overwrites, so a repeated Name keeps its last Value.
          this[key] = value;
        }
    }

    public void WriteXml(XmlWriter writer)
    {
      foreach (DictionaryEntry pair in this)
      {
        writer.WriteStartElement("Pair");
        writer.WriteAttributeString("Name", (string)pair.Key);
        writer.WriteAttributeString("Value", (string)pair.Value);
        writer.WriteEndElement();
      }
    }
  }
}
