using System.Drawing;
using System.Xml.Serialization;

namespace TelviTix.Settings
{
    /// <summary>
    /// Section values are held as objects, and XmlInclude lets the serializer accept boxed
    /// System.Drawing.Color values.
    /// </summary>
    [XmlInclude(typeof(Color))]
    public class DiagrammSettings : SettingsSection
    {
        /// <summary>
        /// These keys must match the ones used by the accessors below. Each key's default also
        /// fixes the type its getter casts to.
        /// </summary>
        public DiagrammSettings()
        {
            Add("temperatureColor", Color.Blue);
            Add("outputVoltageColor", Color.Yellow);
            Add("outputCurrentColor", Color.Green);
            Add("batteryVoltageColor", Color.Red);
            Add("batteryCurrentColor", Color.Black);
        }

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
