/*
 * Tests SerializableStringDictionary and the string handler without resource files. The dictionary
 * is written and read back by hand and through XmlSerializer, which shows its keys come back
 * lowercased. It also checks that a pair with no name is rejected. The handler test feeds an
 * in-memory ResourceSet through a minimal reader and manager, so a lookup returns exactly the one
 * entry given.
 */
using System;
using System.IO;
using System.Resources;
using System.Xml;
using System.Xml.Serialization;
using ElreVel.Strings;
using Xunit;

namespace LX500_StatusMon.Tests
{
    public class StringsTests
    {
        [Fact]
        public void DictionaryRoundTripsThroughXmlWithLowercasedKeys()
        {
            var dict = new SerializableStringDictionary();
            dict["PrinterOne"] = "1200";
            dict["other"] = "7";
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                // WriteXml writes only the pairs, so the test writes the enclosing element itself,
                // as XmlSerializer does for members.
                writer.WriteStartElement(nameof(SerializableStringDictionary));
                dict.WriteXml(writer);
                writer.WriteEndElement();
            }

            var back = new SerializableStringDictionary();
            using (var reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                // MoveToContent puts the reader on the root element before ReadXml starts.
                reader.MoveToContent();
                back.ReadXml(reader);
            }

            // "PrinterOne" is stored as "printerone", so a lookup by the lowercase key finds it.
            Assert.Equal(2, back.Count);
            Assert.Equal("1200", back["printerone"]);
            Assert.Equal("7", back["other"]);

            // As named members, one of them empty, inside another element.
            var serializer = new XmlSerializer(typeof(Holder));
            var xml = new StringWriter();
            // The empty dictionary and the After field that follows it show that reading each
            // dictionary stops at its own end tag. If it did not, the next member would not
            // deserialize.
            serializer.Serialize(xml, new Holder { Counts = dict, Empty = new SerializableStringDictionary(), After = "end" });
            var holder = (Holder)serializer.Deserialize(new StringReader(xml.ToString()));
            Assert.Equal("1200", holder.Counts["printerone"]);
            Assert.Equal(0, holder.Empty.Count);
            Assert.Equal("end", holder.After);
        }

        public class Holder
        {
            public SerializableStringDictionary Counts;
            public SerializableStringDictionary Empty;
            public string After;
        }

        [Fact]
        public void PairWithoutNameThrowsFormatException()
        {
            // The Pair element carries only a Value attribute.
            var xml = "<SerializableStringDictionary><Pair Value=\"1\"/></SerializableStringDictionary>";
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                Assert.Throws<FormatException>(() => new SerializableStringDictionary().ReadXml(reader));
            }
        }

        [Fact]
        public void StringHandlerReturnsResourceTextAndRejectsMissingKey()
        {
            // ResourceSet reads every entry from the reader when it is built, so the set holds
            // just Go → Start.
            var set = new ResourceSet(new MemoryResourceReader("Go", "Start"));
            ElreVel.Strings.StringHandlerST.Instance.ResManager = new SingleSetResourceManager(set);

            Assert.Equal("Start", ElreVel.Strings.StringHandlerST.Instance.Get("Go"));
            // ResourceSet.GetString returns null for a name it lacks, and the handler reports that
            // as ArgumentException.
            Assert.Throws<ArgumentException>(() => ElreVel.Strings.StringHandlerST.Instance.Get("Missing"));
        }

        /// <summary>
        /// Every lookup is answered from the one set, whatever the current culture.
        /// </summary>
        class SingleSetResourceManager : ResourceManager
        {
            readonly ResourceSet _set;
            public SingleSetResourceManager(ResourceSet set) { _set = set; }
            public override string GetString(string name) { return _set.GetString(name); }
        }

        class MemoryResourceReader : IResourceReader
        {
            /// <summary>
            /// A Hashtable's enumerator is already an IDictionaryEnumerator, which is what
            /// IResourceReader's GetEnumerator returns.
            /// </summary>
            readonly System.Collections.Hashtable _values = new System.Collections.Hashtable();
            public MemoryResourceReader(string key, string value) { _values[key] = value; }
            public System.Collections.IDictionaryEnumerator GetEnumerator() { return _values.GetEnumerator(); }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
            /// <summary>
            /// The reader holds nothing to release, so Close and Dispose do nothing.
            /// </summary>
            public void Close() { }
            public void Dispose() { }
        }
    }
}
