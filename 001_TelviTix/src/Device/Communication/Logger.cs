/*
 * Appends semicolon-separated temperature lines to a file, but only while the application's
 * temperature logging setting is on. Init must run first: it picks the file, writes the header row
 * only if the file does not yet exist, and stores the path that every later write appends to. The
 * two lamp overloads build a LogMessage and hand its text to Log(string), which does the file
 * work.
 */
using System;
using TelviTix.Settings;
using System.IO;

namespace TelviTix.Device.Communication
{
    class Logger
    {
        /// <summary>
        /// Reads and writes the shared application setting directly, so changing the setting
        /// anywhere turns every later Init and Log call on or off.
        /// </summary>
        protected static bool Enabled
        {
            get
            {
                return (ApplicationSettings.Instance().LoggerSettings.TempratureEnabled);
            }
            set
            {
                ApplicationSettings.Instance().LoggerSettings.TempratureEnabled = value;
            }
        }
        protected static string _path = "";
        static public bool Init(string path)
        {
            if (!Enabled)
                return (false);

            // With no path given, the name comes from today's long date text plus a fixed suffix,
            // so calls on the same day share one file.
            if (path == null)
                path = DateTime.Now.ToLongDateString() + "_priretia_log.csv";

            if (!File.Exists(path))
            {
                // Create a file to write to. 
                using (StreamWriter sw = File.CreateText(path))
                {
                    sw.WriteLine(LogMessage.Header);
                }
            }

            // Set only when logging is enabled; while disabled the earlier path, initially empty,
            // stays in place.
            _path = path;

            return (true);
        }

        static public bool Log(Lamp lamp)
        {
            LogMessage msg = new LogMessage ();
            msg.SpotName = lamp.Name;
            // Uses the numeric last temperature and leaves the color empty, so the line ends with
            // a bare separator.
            msg.Temprature = lamp.LastTemprature.ToString();
            msg.ElmeVia = "";

            Log(msg.ToString());

            return (true);
        }

        static public bool Log(Lamp lamp, ElmeVia color)
        {
            LogMessage msg = new LogMessage();
            msg.SpotName = lamp.Name;
            // Uses the lamp's string temperature instead and writes "0" when it is empty; the four
            // color channels go into one field, joined by commas inside the semicolon-separated
            // line.
            msg.Temprature = (lamp.Temprature == "") ? "0" : lamp.Temprature;
            msg.ElmeVia = color.Channels[0].ToString() + "," + color.Channels[1].ToString() + "," + color.Channels[2].ToString() + "," + color.Channels[3].ToString();

            Log(msg.ToString());

            return (true);
        }

        static public bool Log(string msg)
        {
            // Every overload ends here, so this one check covers them all; when logging is off
            // nothing is written and false is returned.
            if (!Enabled)
                return (false);

            // The file is opened, appended to and closed for each line rather than kept open.
            using (StreamWriter sw = File.AppendText(_path))
            {
                sw.WriteLine(msg);
            }

            return (true);
        }
    }

    class LogMessage
    {
        protected const string SEPERATOR = ";";

        public string SpotName
        {
            get { return (_spotName); }
            set { _spotName = value; }
        }

        public string ElmeVia
        {
            get { return (_elmeVia); }
            set { _elmeVia = value; }
        }

        public string Temprature
        {
            get { return (_temprature); }
            set { _temprature = value; }
        }

        override public string ToString()
        {
            return(_time.ToShortTimeString() + SEPERATOR + SpotName + SEPERATOR + Temprature + SEPERATOR + ElmeVia);
        }

        static public string Header
        {
            get { return ("time" + SEPERATOR + "module" + SEPERATOR + "temprature in °C" + SEPERATOR + "color"); }
        }

        /// <summary>
        /// Captured when the message is created, so the logged time is when the line was built,
        /// printed in short time format.
        /// </summary>
        protected DateTime _time = DateTime.Now;

        protected string _spotName = "";
        protected string _elmeVia = "";
        protected string _temprature = "";
    }
}
