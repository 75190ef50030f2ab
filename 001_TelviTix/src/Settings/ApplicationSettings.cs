using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace TelviTix.Settings
{
    [XmlRoot(ElementName = "config")]
    public class ApplicationSettings
    {
        /// <summary>
        /// A relative path, so it resolves against the current working directory.
        /// </summary>
        private static readonly String _fileName = "priretia.config.xml";
        /// <summary>
        /// Built once and reused, because constructing an XmlSerializer is costly.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(ApplicationSettings));

        private static ApplicationSettings _instance = null;
        private static Object _lock = new Object();

        private DiagrammSettings _diagrammSection = null;
        private LoggerSettings _loggerSection = null;
        private OtherSettings _otherSettings = null;

        /// <summary>
        /// Creates a new ApplicationSettings-Instance. Use ApplicationSettings.Instance() to get a single
        /// instance.
        /// </summary>
        private ApplicationSettings()
        {
            // The deserializer also runs this constructor, so a section missing from the file
            // keeps these defaults.
            _diagrammSection = new DiagrammSettings();
            _loggerSection = new LoggerSettings();
            _otherSettings = new OtherSettings();
        }

        [XmlElement(ElementName = "diagramm")]
        public DiagrammSettings DiagrammSettings { get { return _diagrammSection; } 
            set { _diagrammSection = value; } }

        [XmlElement(ElementName = "other")]
        public OtherSettings OtherSettings { get {return _otherSettings;}
            set { _otherSettings = value; }
        }

        [XmlElement(ElementName = "logger")]
        public LoggerSettings LoggerSettings
        {
            get { return _loggerSection; }
            set { _loggerSection = value; }
        }

        /// <summary>
        /// Return the single ApplicationSettings-Instance. This method will load the XML-Config-File from 
        /// the current directory, if there's one. Otherwise it will create a new XML-Config-File and writes 
        /// it to the current directory (you can call this "saving the defauls"). 
        /// </summary>
        /// <returns>An instance of ApplicationSettings representing the current XML-Config-File</returns>
        public static ApplicationSettings Instance()
        {
            // The first check skips the lock once loaded. The second stops two threads that both
            // saw null from each loading the file.
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        // load the file
                        if (!File.Exists(_fileName) || !Load())
                        {
                            _instance = new ApplicationSettings();
                            // Only a missing file is created with the defaults; one that fails to
                            // load is kept as the user left it. The result of Save is not checked,
                            // so the defaults are returned even when writing fails.
                            if (!File.Exists(_fileName))
                            {
                                Save();
                            }
                        }
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Load the current priretia.config.xml
        /// </summary>
        /// <returns>False if the file cannont be opened</returns>
        public static bool Load()
        {
            try
            {
                using (FileStream fs = new FileStream(_fileName, FileMode.Open))
                {
                    // _instance is replaced directly. Callers that kept the earlier instance do
                    // not see values loaded later.
                    _instance = (ApplicationSettings)_serializer.Deserialize(fs);
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, including malformed XML, returns false, and Instance() then
                // runs on the defaults.
                return false;
            }
        }

        /// <summary>
        /// Save the Settings in the current config file
        /// </summary>
        /// <returns>False if the file cannont be written</returns>
        public static bool Save()
        {
            try
            {
                // FileMode.Create truncates an existing file before anything is written.
                using (FileStream fs = new FileStream(_fileName, FileMode.Create))
                {
                    // Writes whatever _instance holds when Save is called.
                    _serializer.Serialize(fs, _instance);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
