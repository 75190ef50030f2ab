/*
 * Keeps diagram settings as string-keyed values in a settings section: line colours for eight LED
 * modules and two T5 lamps, five custom colours, and grid options. Each colour is stored as text;
 * GetLineColor parses it with ColorConverter on every read, and SetLineColor writes
 * Color.ToString(), which is an "#AARRGGBB" string. LineColorsSirius and LineColorsHybrid turn the
 * stored colours into new brush arrays on each access. The grid spacing setters clamp input by
 * replacing any out-of-range value with a fixed fallback instead of throwing.
 */
using System.Windows.Media;

namespace TelviTix.Settings
{
    using System;
    using System.ComponentModel;

    public partial class DiagrammSettings : SettingsSection
    {
        /// <summary>
        /// Category and Description are read by property-grid style editors to group and describe
        /// this entry.
        /// </summary>
        [Category("Linecolors")]
        [Description("Linecolor for LED Module 1")]
        public Color LineColorLedModule1
        {
            // Text that ColorConverter cannot parse throws on read, not when it is stored.
            get { return GetLineColor("ledLineColor1"); }
            set { SetLineColor("ledLineColor1", value); }
        }

        [Category("Linecolors")]
        [Description("Linecolor for LED Module 2")]
        public Color LineColorLedModule2
        {
            get { return GetLineColor("ledLineColor2"); }
            set { SetLineColor("ledLineColor2", value); }
        }

        [Category("Linecolors")]
        [Description("Linecolor for LED Module 3")]
        public Color LineColorLedModule3
        {
            get { return GetLineColor("ledLineColor3"); }
            set { SetLineColor("ledLineColor3", value); }
        }

        [Category("Linecolors")]
        [Description("Linecolor for LED Module 4")]
        public Color LineColorLedModule4
        {
            get { return GetLineColor("ledLineColor4"); }
            set { SetLineColor("ledLineColor4", value); }
        }

        [Category("Linecolors")]
        [Description("Linecolor for LED Module 5")]
        public Color LineColorLedModule5
        {
            get { return GetLineColor("ledLineColor5"); }
            set { SetLineColor("ledLineColor5", value); }
        }

        [Category("Linecolors")]
        [Description("Linecolor for LED Module 6")]
        public Color LineColorLedModule6
        {
            get { return GetLineColor("ledLineColor6"); }
            set { SetLineColor("ledLineColor6", value); }
        }

        [Category("Linecolors")]
        [Description("Linecolor for LED Module 7")]
        public Color LineColorLedModule7
        {
            get { return GetLineColor("ledLineColor7"); }
            set { SetLineColor("ledLineColor7", value); }
        }

        [Category("Linecolors")]
        [Description("Linecolor for LED Module 8")]
        public Color LineColorLedModule8
        {
            get { return GetLineColor("ledLineColor8"); }
            set { SetLineColor("ledLineColor8", value); }
        }

        /// <summary>
        /// The T5 lamp colours are kept under separate keys from the LED module colours.
        /// </summary>
        [Category("Linecolors")]
        [Description("Linecolor for T5 Module 1")]
        public Color LineColorT5Lamp1
        {
            get
            {
                return GetLineColor("t5LineColor1");
            }
            set
            {
                SetLineColor("t5LineColor1", value);
            }
        }

        [Category("Linecolors")]
        [Description("Linecolor for T5 Module 2")]
        public Color LineColorT5Lamp2
        {
            get
            {
                return GetLineColor("t5LineColor2");
            }
            set
            {
                SetLineColor("t5LineColor2", value);
            }
        }

        /// <summary>
        /// The defaults are opaque "#AARRGGBB" strings, the same form that SetLineColor writes.
        /// </summary>
        [Category("CustomColors")]
        [Description("Custom color 1")]
        public Color CustomColor1
        {
            get { return GetLineColor("customColor1"); }
            set { SetLineColor("customColor1", value); }
        }
        [Category("CustomColors")]
        [Description("Custom color 2")]
        public Color CustomColor2
        {
            get { return GetLineColor("customColor2"); }
            set { SetLineColor("customColor2", value); }
        }
        [Category("CustomColors")]
        [Description("Custom color 3")]
        public Color CustomColor3
        {
            get { return GetLineColor("customColor3"); }
            set { SetLineColor("customColor3", value); }
        }
        [Category("CustomColors")]
        [Description("Custom color 4")]
        public Color CustomColor4
        {
            get { return GetLineColor("customColor4"); }
            set { SetLineColor("customColor4", value); }
        }
        [Category("CustomColors")]
        [Description("Custom color 5")]
        public Color CustomColor5
        {
            get { return GetLineColor("customColor5"); }
            set { SetLineColor("customColor5", value); }
        }

        [Category("Grid")]
        [Description("Show grid in Diagramm")]
        public bool ShowGrid
        {
            // Convert.ToBoolean accepts a stored bool or its "True"/"False" text.
            get { return Convert.ToBoolean(this["gridEnable"]); }
            set { this["gridEnable"] = value; }
        }

        [Category("Grid")]
        [Description("Snap to grid")]
        public bool SnapToGrid
        {
            get { return Convert.ToBoolean(this["gridSnap"]); }
            set { this["gridSnap"] = value; }
        }

        [Category("Grid")]
        [Description("Spacing for time axes in minutes")]
        public int SpacingTime
        {
            get { return Convert.ToInt32(this["gridStepX"]); }
            set
            {
                // The valid range is 5 to 720 minutes; for example 30 is stored unchanged, while 0
                // or 1000 is stored as 5, which differs from the default of 60.
                if (value >= 5 && value <= 720)
                {
                    this["gridStepX"] = value;
                }
                else
                {
                    this["gridStepX"] = 5;
                }
            }
        }

        [Category("Grid")]
        [Description("Spacing for intensity axes in percentage")]
        public int SpacingIntensity
        {
            get { return Convert.ToInt32(this["gridStepY"]); }
            set
            {
                // The valid range is 1 to 50 percent; for example 0 or 75 is stored as 10, the
                // same as the default.
                if (value >= 1 && value <= 50)
                {
                    this["gridStepY"] = value;
                }
                else
                {
                    this["gridStepY"] = 10;
                }
            }
        }

        public DiagrammSettings()
        {
            // Set default values
            // The keys of the System.Drawing colours must match their accessors in
            // DiagrammSettings.DrawingColors.cs, which store them as the text that
            // GetDrawingColor parses.
            this.Add("temperatureColor", "Blue");
            this.Add("outputVoltageColor", "Yellow");
            this.Add("outputCurrentColor", "Green");
            this.Add("batteryVoltageColor", "Red");
            this.Add("batteryCurrentColor", "Black");
            // These six keys and defaults are the same as those in DatabaseSettings.
            this.Add("server", "");
            this.Add("database", "");
            this.Add("user", "");
            this.Add("password", "");
            this.Add("timeout", 0);
            this.Add("security", 0);
            // SolidColorBrush.ToString() gives the colour as "#AARRGGBB" text, for example
            // "#FFFFFFFF" for white, which GetLineColor parses back.
            this.Add("ledLineColor1", Brushes.White.ToString());
            this.Add("ledLineColor2", Brushes.White.ToString());
            this.Add("ledLineColor3", Brushes.White.ToString());
            this.Add("ledLineColor4", Brushes.HotPink.ToString());
            this.Add("ledLineColor5", Brushes.Green.ToString());
            this.Add("ledLineColor6", Brushes.Yellow.ToString());
            this.Add("ledLineColor7", Brushes.Violet.ToString());
            this.Add("ledLineColor8", Brushes.Tomato.ToString());
            this.Add("t5LineColor1", Brushes.White.ToString());
            this.Add("t5LineColor2", Brushes.White.ToString());
            this.Add("customColor1", "#FFC7BFB3");
            this.Add("customColor2", "#FFC7C7C7");
            this.Add("customColor3", "#FFC2C7B3");
            this.Add("customColor4", "#FF7A756E");
            this.Add("customColor5", "#FF777A6E");
            this.Add("gridEnable", false);
            this.Add("gridStepY", 10);
            this.Add("gridStepX", 60);
            this.Add("gridSnap", false);
        }

        /// <summary>
        /// Browsable(false) hides this computed value from property grids. Index 0 to 7 holds LED
        /// modules 1 to 8; each access parses all eight colours again and creates new brushes.
        /// </summary>
        [Browsable(false)]
        public Brush[] LineColorsSirius
        {
            get
            {
                return new Brush[]
                {
                    new SolidColorBrush(LineColorLedModule1),
                    new SolidColorBrush(LineColorLedModule2),
                    new SolidColorBrush(LineColorLedModule3),
                    new SolidColorBrush(LineColorLedModule4),
                    new SolidColorBrush(LineColorLedModule5),
                    new SolidColorBrush(LineColorLedModule6),
                    new SolidColorBrush(LineColorLedModule7),
                    new SolidColorBrush(LineColorLedModule8)
                };
            }
        }

        /// <summary>
        /// T5 lamps 1 and 2 take indexes 0 and 1, and LED modules 1 to 8 take indexes 2 to 9.
        /// </summary>
        [Browsable(false)]
        public Brush[] LineColorsHybrid
        {
            get
            {
                return new Brush[]
                {
                    new SolidColorBrush(LineColorT5Lamp1),
                    new SolidColorBrush(LineColorT5Lamp2),
                    new SolidColorBrush(LineColorLedModule1),
                    new SolidColorBrush(LineColorLedModule2),
                    new SolidColorBrush(LineColorLedModule3),
                    new SolidColorBrush(LineColorLedModule4),
                    new SolidColorBrush(LineColorLedModule5),
                    new SolidColorBrush(LineColorLedModule6),
                    new SolidColorBrush(LineColorLedModule7),
                    new SolidColorBrush(LineColorLedModule8)
                };
            }
        }

        /// <summary>
        /// Goes through ToString, so a stored Color object and its text form both parse.
        /// </summary>
        protected Color GetLineColor(string name)
        {
            return (Color)ColorConverter.ConvertFromString(this[name].ToString());
        }

        protected void SetLineColor(string name, Color color)
        {
            this[name] = color.ToString();
        }
    }
}
