/*
 * Supplies the named colors that the settings and connectors use as predefined entries, each built
 * from a translated name, four channel values and a translated background color. Every property
 * getter constructs a new ElmeVia. Callers can therefore change one without affecting others, and
 * two reads never return the same object.
 */
using System.Windows.Media;

namespace TelviTix.Device
{
    public class ElmeVias
    {

        /// <summary>
        /// Parses an HTML color string, such as a color name or #RRGGBB, with System.Drawing, then
        /// copies its alpha, red, green and blue into a WPF Color.
        /// </summary>
        public static Color FromName(string colorName)
        {
            System.Drawing.Color c = System.Drawing.ColorTranslator.FromHtml(colorName);
            return new Color(){A = c.A, B = c.B, G = c.G, R = c.R};
        }


        public static ElmeVia BluePlus
        {
            get { return new ElmeVia(Translate.GetString("PredefinedColor1"), 0, 255, 132, 90, FromName(Translate.GetString("PredefinedColor1bgColor")), true); }
        }
        public static ElmeVia AquaBlueSpecial
        {
            get { return new ElmeVia(Translate.GetString("PredefinedColor2"), 4, 160, 45, 255, FromName(Translate.GetString("PredefinedColor2bgColor")), true); }
        } 

        public static ElmeVia BlueAquaBlue
        {
            get { return new ElmeVia(Translate.GetString("PredefinedColor3"), 20, 255, 155, 255, FromName(Translate.GetString("PredefinedColor3bgColor")), true); }
        }
        public static ElmeVia CoralPlus
        {
            get { return new ElmeVia(Translate.GetString("PredefinedColor4"), 130, 255, 172, 255, FromName(Translate.GetString("PredefinedColor4bgColor")), true); ; }
        }

        public static ElmeVia PurplePlus
        {
            get { return new ElmeVia(Translate.GetString("PredefinedColor5"), 255, 132, 156, 90, FromName(Translate.GetString("PredefinedColor5bgColor")), true); }
        }

        public static ElmeVia LpsSps
        {
            get { return new ElmeVia(Translate.GetString("PredefinedColor6"), 50, 255, 255, 125, FromName(Translate.GetString("PredefinedColor6bgColor")), true); }
        }

        /// <summary>
        /// Violet through LpsSpsOsram reuse the translation keys PredefinedColor1 to 5 of BluePlus
        /// through PurplePlus, so the two sets get the same names and background colors position by
        /// position.
        /// </summary>
        public static ElmeVia Violet
        {
            get { return new ElmeVia(Translate.GetString("PredefinedColor1"), 255, 0, 0, 0, FromName(Translate.GetString("PredefinedColor1bgColor")), true); }
        }

        public static ElmeVia RoyalBlue
        {
            get { return new ElmeVia(Translate.GetString("PredefinedColor2"), 0, 255, 0, 0, FromName(Translate.GetString("PredefinedColor2bgColor")), true); }
        }

        public static ElmeVia Blue
        {
            get { return new ElmeVia(Translate.GetString("PredefinedColor3"), 0, 0, 255, 0, FromName(Translate.GetString("PredefinedColor3bgColor")), true); }
        }

        public static ElmeVia White
        {
            get { return new ElmeVia(Translate.GetString("PredefinedColor4"), 0, 0, 0, 255, FromName(Translate.GetString("PredefinedColor4bgColor")), true); }
        }

        public static ElmeVia LpsSpsOsram
        {
            get { return new ElmeVia(Translate.GetString("PredefinedColor5"), 255, 200, 255, 125, FromName(Translate.GetString("PredefinedColor5bgColor")), true); }
        }

        /// <summary>
        /// T5Lamp and Off use fixed names and colors rather than translated ones; LoadT5 gives
        /// every T5 point T5Lamp.
        /// </summary>
        public static ElmeVia T5Lamp
        {
            get { return new ElmeVia("T5White", 0, 0, 0, 255, Colors.White, true); }
        }

        public static ElmeVia Off
        {
            get { return new ElmeVia("Off", 0, 0, 0, 0, Colors.Black, true); }
        }


    }
}
