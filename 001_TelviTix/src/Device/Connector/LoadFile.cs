/*
 * Reads a project from an XML file into the same lamp, color and version structures that the
 * device connectors fill; the save methods do nothing and report success. Setting FileName loads
 * and parses the file, and every load method then works from its root element. LoadColors must
 * come before LoadLamps, because LED nodes pick their color by position in the list LoadColors
 * keeps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Xml;

namespace TelviTix.Device.Connector
{
    class LoadFile : IConnector
    {
        protected XmlDocument _doc = new XmlDocument();
        protected XmlNode _root;
        protected string _fileName = "default.xml";
        protected List<ElmeVia> _colors;

        public string FileName
        {
            get { return _fileName; }
            // The file is loaded before any field is assigned, so a file that fails to parse
            // throws and leaves _root and _fileName unchanged. With XmlResolver set to null,
            // external references in the file are not resolved.
            set
            {
                _doc.XmlResolver = null;
                _doc.Load(value);
                _root = _doc.DocumentElement;
                _fileName = value;
            }
        }

        #region IConnector Members

        public bool SaveLamps(List<Lamp> lamps)
        {
            return true;
        }

        /// <summary>
        /// Uses the first child element named Lamps; if there is none it returns false and leaves
        /// the list empty.
        /// </summary>
        public bool LoadLamps(List<Lamp> lamps)
        {
            lamps.Clear();
            foreach (XmlNode n in _root.ChildNodes)
                if (n.Name == "Lamps")
                    return LoadLamps(n, lamps);
            return false;
        }

        protected bool LoadLamps(XmlNode parent, List<Lamp> lamps)
        {
            // lampCounter supplies addresses, starting at 1, to lamps of either type that lack an
            // Address attribute. The other two counters number the display names per type; for
            // example, the second T5 lamp gets the translated T5 name followed by 2.
            var lampCounter = 1;
            var t5LampCounter = 1;
            var spotLampCounter = 1;
            string name;
            foreach (XmlNode n in parent.ChildNodes)
            {
                // Any child that is not a Lamp ends the load with false; lamps read before it stay
                // in the list.
                if (n.Name != "Lamp")
                    return false;

                Lamp lamp = null;
                // Only the exact value T5 makes a T5 lamp; any other Type becomes LED.
                if (n.Attributes["Type"].InnerText == "T5")
                {
                    lamp = new Lamp(Lamp.Types.T5);
                    name = string.Format("{0} {1}", Translate.GetString("NameT5"), t5LampCounter++);
                }
                else
                {
                    lamp = new Lamp(Lamp.Types.LED);
                    name = string.Format("{0} {1}", Translate.GetString("NameLED"), spotLampCounter++);
                }

                if (n.Attributes.GetNamedItem("Address") != null)
                    lamp.Address = Convert.ToInt32(n.Attributes["Address"].InnerText);
                else
                    lamp.Address = lampCounter++;

                lamp.Name = name;

                foreach (XmlNode node in n.ChildNodes)
                {
                    if (node.Name == "Nodes")
                        LoadNodes(node, lamp);
                }
                lamps.Add(lamp);
            }
            return true;
        }


        protected bool LoadNodes(XmlNode parent, Lamp lamp)
        {
            foreach (XmlNode n in parent.ChildNodes)
            {
                Node node;
                if (lamp.Type == Lamp.Types.LED)
                {
                    // Color is a position in _colors, not the Index attribute of a color.
                    // Intensity accepts a comma as the decimal separator, so 12,5 is read as 12.5.
                    node = new Node(Convert.ToInt32(n.Attributes["Timestamp"].InnerText), Convert.ToDouble(n.Attributes["Intensity"].InnerText.Replace(',','.'), CultureInfo.InvariantCulture), _colors[Convert.ToInt32(n.Attributes["Color"].InnerText)]);
                }
                else
                {
                    node = new Node(Convert.ToInt32(n.Attributes["Timestamp"].InnerText), Convert.ToDouble(n.Attributes["Intensity"].InnerText.Replace(',', '.'), CultureInfo.InvariantCulture), ElmeVias.T5Lamp);
                }


                lamp.AddSupportingPoint(node);

            }
            return true;
        }

        /// <summary>
        /// Clears the list, reads the first Colors element and keeps the list in _colors for
        /// LoadNodes; returns false if there is no such element.
        /// </summary>
        public bool LoadColors(List<ElmeVia> colors)
        {
            colors.Clear();
            foreach (XmlNode n in _root.ChildNodes)
                if (n.Name == "Colors")
                {
                    var result = LoadColors(n, colors);
                    _colors = colors;
                    return result;
                    
                }
                    
            return false;
        }

        public bool LoadVersion(ref DeviceVersion version)
        {
            // The XPath is absolute, so it matches only a document element with that name. If it
            // is absent, the version stays Hybrid; an unknown Version value also leaves Hybrid,
            // and LED is read as Sirius.
            XmlNode root = _root.SelectSingleNode("/PRIRETIA_Project");
            version = DeviceVersion.Hybrid;
            if (root == null)
                return true;
            
            switch (root.Attributes["Version"].Value)
            {
                case "Hybrid":
                    version = DeviceVersion.Hybrid;
                    break;
                case "Sirius":
                case "LED":
                    version = DeviceVersion.Sirius;
                    break;
                case "HybridOsram":
                    version = DeviceVersion.HybridOsram;
                    break;
                case "SiriusOsram":
                    version = DeviceVersion.SiriusOsram;
                    break;

            }

            return true;
        }

        protected virtual bool LoadColors(XmlNode parent, List<ElmeVia> colors)
        {
            foreach (XmlNode n in parent.ChildNodes)
            {
                var color = new ElmeVia();
                color.Name = n.Attributes["Name"].InnerText;
                // Channel attributes are named Channel1 upwards, one for each entry in the color's
                // Channels. Rgb is parsed by the WPF ColorConverter, for example a color name or
                // #RRGGBB, and Defined by Convert.ToBoolean, which accepts True or False.
                for (int i = 0; i < color.Channels.Count(); i++)
                    color.Channels[i] = Convert.ToInt32(n.Attributes["Channel" + (i+1)].InnerText);
                color.Index = Convert.ToInt32(n.Attributes["Index"].InnerText);
                color.RgbColor = (Color)ColorConverter.ConvertFromString(n.Attributes["Rgb"].InnerText);
                color.IsPredefinedColor = Convert.ToBoolean(n.Attributes["Defined"].InnerText);
                colors.Add(color);
            }
            return true;
        }

        public bool SaveColors(List<ElmeVia> colors)
        {
            return true;
        }
        #endregion


        #region IConnector Members


        public BackgroundWorker Worker { get; set; }

        #endregion
    }
}
