/*
 * Builds a project XML document in memory and writes it to disk on request. The constructor
 * creates the root element carrying the device version. SaveLamps and SaveColors each append one
 * new child section to that root, and WriteFile saves whatever has been appended so far. So those
 * calls must come before WriteFile, and repeating one adds a second section. LoadLamps and
 * LoadColors leave their lists untouched, and LoadVersion hands back the constructor's version.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Windows.Media;

namespace TelviTix.Device.Connector
{
    class SaveFile : IConnector
    {
        protected XmlDocument _doc = new XmlDocument();
        protected XmlNode _root;
        protected string _fileName = "default.xml";
        protected DeviceVersion _version;

        #region Constructor

        public SaveFile(DeviceVersion version)
        {
            _root = _doc.CreateElement("PRIRETIA_Project");
            _doc.AppendChild(_root);
            XmlAttribute xmlAttribute = _doc.CreateAttribute("Version");
            xmlAttribute.InnerText = version.ToString();
            _root.Attributes.Append(xmlAttribute);
            _version = version;
        }

        #endregion
        
        /// <summary>
        /// Returns true whenever XmlDocument.Save returns; an I/O failure surfaces as an exception
        /// from Save.
        /// </summary>
        public bool WriteFile(string fileName)
        {
            _doc.Save(fileName);
            return true;
        }

        public bool SaveLamps(List<Lamp> lamps)
        {
            // A new Lamps element is attached on every call, even for an empty list.
            XmlNode xmlNodeLamps = _doc.CreateElement("Lamps");

            foreach (var lamp in lamps)
                AddLamp(lamp, xmlNodeLamps);

            _root.AppendChild(xmlNodeLamps);
            return true;
        }

        /// <summary>
        /// An empty lamp.Nodes still produces an empty Nodes element under the lamp.
        /// </summary>
        protected bool AddLamp(Lamp lamp, XmlNode node)
        {
            XmlNode xmlNode = _doc.CreateElement("Lamp");
            XmlAttribute xmlAttribute = _doc.CreateAttribute("Name");
            xmlAttribute.InnerText = lamp.Name;
            xmlNode.Attributes.Append(xmlAttribute);

            xmlAttribute = _doc.CreateAttribute("Type");
            xmlAttribute.InnerText = lamp.Type.ToString();
            xmlNode.Attributes.Append(xmlAttribute);

            xmlAttribute = _doc.CreateAttribute("Address");
            xmlAttribute.InnerText = lamp.Address.ToString();
            xmlNode.Attributes.Append(xmlAttribute);
            
            XmlNode xmlNodeSupPoints = _doc.CreateElement("Nodes");
            foreach (var supPoint in lamp.Nodes)
                AddSupportingPoint(supPoint, xmlNodeSupPoints);

            xmlNode.AppendChild(xmlNodeSupPoints);
            node.AppendChild(xmlNode);
            return true;
        }

        protected bool AddSupportingPoint(Node supPoint, XmlNode node)
        {
            XmlNode xmlNode = _doc.CreateElement("Node");
            XmlAttribute xmlAttribute = _doc.CreateAttribute("Timestamp");
            xmlAttribute.InnerText = supPoint.Timestamp.ToString();
            xmlNode.Attributes.Append(xmlAttribute);

            xmlAttribute = _doc.CreateAttribute("Intensity");
            // Intensity uses the invariant culture, so the decimal separator is a dot on any
            // locale. Timestamp is written with the current culture.
            xmlAttribute.InnerText = supPoint.Intensity.ToString(System.Globalization.CultureInfo.InvariantCulture);
            xmlNode.Attributes.Append(xmlAttribute);

            xmlAttribute = _doc.CreateAttribute("Color");
            // Only the color's Index is stored, so a node refers by number to an entry of the
            // Colors section.
            xmlAttribute.InnerText = supPoint.ElmeVia.Index.ToString();
            xmlNode.Attributes.Append(xmlAttribute);

            node.AppendChild(xmlNode);
            return true;
        }

        
        public bool LoadLamps(List<Lamp> lamps)
        {
            return true;
        }


        public bool LoadColors(List<ElmeVia> colors)
        {
            return true;
        }

        public bool LoadVersion(ref DeviceVersion version)
        {
            version = _version;
            return true;

        }

        public bool SaveColors(List<ElmeVia> colors)
        {
            XmlNode xmlNodeColors = _doc.CreateElement("Colors");

            XmlNode xmlNodeColor = null;
            XmlAttribute xmlAttribute = null;

            int channelIndex = 1;

            foreach (var color in colors)
            {
                xmlNodeColor = _doc.CreateElement("Color");

                xmlAttribute = _doc.CreateAttribute("Index");
                xmlAttribute.InnerText = color.Index.ToString();
                xmlNodeColor.Attributes.Append(xmlAttribute);

                xmlAttribute = _doc.CreateAttribute("Name");
                xmlAttribute.InnerText = color.Name;
                xmlNodeColor.Attributes.Append(xmlAttribute);

                xmlAttribute = _doc.CreateAttribute("Defined");
                // Defined holds the bool's text, True or False.
                xmlAttribute.InnerText = color.IsPredefinedColor.ToString();
                xmlNodeColor.Attributes.Append(xmlAttribute);

                xmlAttribute = _doc.CreateAttribute("Rgb");
                xmlAttribute.InnerText = color.RgbColor.ToString();
                xmlNodeColor.Attributes.Append(xmlAttribute);
                
                // Channel attributes are numbered from 1 again for every color, e.g. four channels
                // give Channel1 to Channel4.
                channelIndex = 1;
                foreach (var channel in color.Channels)
                {
                    xmlAttribute = _doc.CreateAttribute("Channel" + channelIndex.ToString());
                    xmlAttribute.InnerText = channel.ToString();
                    xmlNodeColor.Attributes.Append(xmlAttribute);
                    channelIndex++;
                }
                
                xmlNodeColors.AppendChild(xmlNodeColor);
            }

            _root.AppendChild(xmlNodeColors);

            return true;
        }

        public BackgroundWorker Worker
        {
            get;
            set;
        }
    }
}
