/*
 * Stores named settings in a string-keyed dictionary of objects and serializes them as XML through
 * IXmlSerializable. The XML is a dictionary element with one item element per entry, carrying key,
 * value and type attributes. Subclasses read and write entries through the protected indexer and
 * Add. Reading back stores every value as the string from its value attribute; the type attribute
 * is written but never read.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TelviTix.Settings
{

    [System.Serializable]
    public class SettingsSection : IXmlSerializable
    {

        protected object this[string key]
        {
            // The getter throws KeyNotFoundException for an absent key. The setter adds the key or
            // overwrites its value.
            get { return _settings[key]; }
            set { _settings[key] = value; }
        }

        protected void Add(string key, object value)
        {
            // Throws ArgumentException if the key already exists.
            _settings.Add(key, value);
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            bool wasEmpty = reader.IsEmptyElement;
            // Moves past the wrapping start element. An empty element leaves the dictionary
            // unchanged.
            reader.Read();

            if (wasEmpty) return;
            string _key = null;
            object _val = null;

            {
                for (bool wasFound = reader.ReadToDescendant("item"); wasFound; wasFound = reader.ReadToNextSibling("item"))
                {
                    _key = reader.GetAttribute("key");
                    _val = reader.GetAttribute("value");
                    // A repeated key keeps the value of its last item. An item without a key
                    // attribute makes this assignment throw.
                    _settings[_key] = _val;
                }

                reader.Skip();
                reader.Skip();
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("dictionary");

            foreach (string key in _settings.Keys)
            {
                object value = _settings[key];

                writer.WriteStartElement("item");
                writer.WriteAttributeString("key", key);
                // A null value makes ToString throw here.
                writer.WriteAttributeString("value", value.ToString());
                writer.WriteAttributeString("type", value.GetType().ToString());

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private Dictionary<string, object> _settings = new Dictionary<string, object>();
    }
}
