using System.Drawing;
using System.Xml.Serialization;

namespace TelviTix.Settings
{
    /// <summary>
    /// Section values are held as objects, and XmlInclude lets the serializer accept boxed
    /// System.Drawing.Color values.
    /// </summary>
    [XmlInclude(typeof(Color))]
    public partial class DiagrammSettings : SettingsSection
    {
        public Color TemperatureColor
        {
            // This is a direct unbox, so a stored value that is not a System.Drawing.Color throws
            // InvalidCastException.
            get { return (Color)this["temperatureColor"]; }
            set { this["temperatureColor"] = value; }
        }

        public Color OutputVoltageColor
        {
            get { return (Color)this["outputVoltageColor"]; }
            set { this["outputVoltageColor"] = value; }
        }

        public Color OutputCurrentColor
        {
            get { return (Color)this["outputCurrentColor"]; }
            set { this["outputCurrentColor"] = value; }
        }

        public Color BatteryVoltageColor
        {
            get { return (Color)this["batteryVoltageColor"]; }
            set { this["batteryVoltageColor"] = value; }
        }

        public Color BatteryCurrentColor
        {
            get { return (Color)this["batteryCurrentColor"]; }
            set { this["batteryCurrentColor"] = value; }
        }
    }
}
