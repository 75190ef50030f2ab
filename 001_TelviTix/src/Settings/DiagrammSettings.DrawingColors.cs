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
            // Stored as text, so a value loaded from XML parses the same as a default.
            get { return GetDrawingColor("temperatureColor"); }
            set { SetDrawingColor("temperatureColor", value); }
        }

        public Color OutputVoltageColor
        {
            get { return GetDrawingColor("outputVoltageColor"); }
            set { SetDrawingColor("outputVoltageColor", value); }
        }

        public Color OutputCurrentColor
        {
            get { return GetDrawingColor("outputCurrentColor"); }
            set { SetDrawingColor("outputCurrentColor", value); }
        }

        public Color BatteryVoltageColor
        {
            get { return GetDrawingColor("batteryVoltageColor"); }
            set { SetDrawingColor("batteryVoltageColor", value); }
        }

        public Color BatteryCurrentColor
        {
            get { return GetDrawingColor("batteryCurrentColor"); }
            set { SetDrawingColor("batteryCurrentColor", value); }
        }

        /// <summary>
        /// Reads the invariant text of ColorConverter: a name such as "Blue", or "R, G, B" with
        /// the alpha first when it is not 255.
        /// </summary>
        protected Color GetDrawingColor(string name)
        {
            return (Color)new ColorConverter().ConvertFromInvariantString(this[name].ToString());
        }

        protected void SetDrawingColor(string name, Color color)
        {
            this[name] = new ColorConverter().ConvertToInvariantString(color);
        }
    }
}
