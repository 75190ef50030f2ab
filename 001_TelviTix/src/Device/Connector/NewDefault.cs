/*
 * Builds a "New" menu from the XML files in the relative "default" folder, grouping them by a
 * translated device type, and records each menu item's numeric id against its file path so
 * GetFileById can later resolve a selection. Instances load a file through the LoadFile base, then
 * replace color slots 5 to 9 with custom colors from the application settings. GetMenuItems must
 * run before GetFileById can return a path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows.Controls;
using TelviTix.Settings;

namespace TelviTix.Device.Connector
{
    class NewDefault : LoadFile
    {
        public NewDefault(string filename)
        {
            FileName = filename;
        }

        protected override bool LoadColors(XmlNode parent, List<ElmeVia> colors)
        {
            // The list needs at least ten entries after the base load, or the indexing below
            // throws; the base result is returned unchanged.
            bool res = base.LoadColors(parent, colors);
            colors[5].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor1;
            colors[6].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor2;
            colors[7].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor3;
            colors[8].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor4;
            colors[9].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor5;
            return res;
        }

        public static void GetMenuItems(MenuItem parentItem)
        {
            var filenames = Directory.EnumerateFiles("default", "*.xml");
            int id = 0;
            string type;
            var groups = new Dictionary<string, List<MenuItem>>();
            foreach (var fn in filenames)
            {
                XmlTextReader reader = new XmlTextReader(fn);
                reader.XmlResolver = null;
                reader.ReadToFollowing("PRIRETIA_Project");
                reader.MoveToAttribute("Version");
                // Version "X" becomes the lookup key "DeviceName.X"; a null translation falls back
                // to "Undefined".
                type = Translate.GetString(string.Format("DeviceName.{0}", reader.Value));
                if (type == null)
                    type = "Undefined";
                reader.ReadToFollowing("LampInfo");
                reader.MoveToAttribute("Name");
                MenuItem item = new MenuItem();
                item.Header = reader.Value;
                reader.Close();
                // The name carries the same id used as the _files key, so the third file read gets
                // "New2" and key 2.
                item.Name = "New" + id.ToString();
                if (!groups.ContainsKey(type))
                    groups.Add(type, new List<MenuItem>());
                groups[type].Add(item);
                // Ids restart at 0 on each call, so calling this twice makes Dictionary.Add throw
                // on a duplicate key.
                _files.Add(id++, fn);
            }
            foreach (var group in groups)
            {
                MenuItem context = new MenuItem();
                context.Header = group.Key;
                foreach (var item in group.Value)
                    context.Items.Add(item);
                parentItem.Items.Add(context);
            }
        }

        public static string GetFileById(int id)
        {
            // An unknown id gives an empty string rather than an exception.
            if (_files.ContainsKey(id))
                return _files[id];
            else
                return "";
        }

        protected static Dictionary<int, string> _files = new Dictionary<int, string>();
    }
}
