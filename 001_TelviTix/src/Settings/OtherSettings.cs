/*
 * Holds general options: two tooltip flags, the UI language, automatic time update on connect, and
 * a COM port name. Booleans are read through Convert.ToBoolean and the language through Enum.Parse
 * on the stored value's text, so an enum value and its name both read back. The two tooltip flags
 * are marked Browsable(false) and stay hidden in property grids.
 */
using System;
using System.ComponentModel;

namespace TelviTix.Settings
{
    public class OtherSettings : SettingsSection
    {
        public enum Languages
        {
            SYSTEM,
            DE,
            EN,
        }
        public OtherSettings()
        {
            this.Add("tooltipsEnabled", true);
            this.Add("tooltipsNameEnabled", false);
            // The enum value itself is stored here; the Language getter works from its name text.
            this.Add("lang", Languages.SYSTEM);
            this.Add("timeUpdateEnabled", true);
            this.Add("comPort", "");
        }

        [Browsable(false)]
        public bool TooltipsNameEnabled
        {
            get { return Convert.ToBoolean(this["tooltipsNameEnabled"]); }
            set { this["tooltipsNameEnabled"] = value; }
        }

        [Browsable(false)]
        [CategoryAttribute("Other")]
        [DescriptionAttribute("Show tooltips on hover over elements")]
        public bool TooltipsEnabled
        {
            get { return Convert.ToBoolean(this["tooltipsEnabled"]); }
            set { this["tooltipsEnabled"] = value; }
        }

        [CategoryAttribute("Other")]
        [DescriptionAttribute("Select a language")]
        public Languages Language
        {
            // Enum.Parse matches names case-sensitively here, so "de" throws ArgumentException
            // while "DE" parses.
            get { return (Languages)Enum.Parse(typeof(Languages), this["lang"].ToString()); }
            set { this["lang"] = value; }
        }

        [CategoryAttribute("Other")]
        [DescriptionAttribute("Auto update time on connect")]
        public bool TimeUpdateEnabled
        {
            get { return Convert.ToBoolean(this["timeUpdateEnabled"]); }
            set { this["timeUpdateEnabled"] = value; }
        }

        [CategoryAttribute("Other")]
        [DescriptionAttribute("Com Port for communication")]
        public string ComPort
        {
            // The default is an empty string; a null value stored here makes ToString throw.
            get { return this["comPort"].ToString(); }
            set { this["comPort"] = value; }
        }
    }
}
