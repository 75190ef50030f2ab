/*
 * Keeps database connection values under string keys of a settings section, puts typed properties
 * over them and builds a connection string from them. Timeout and Security are stored as integers
 * and parsed back from their text. Security stores true as 1 and false as 0, and reads any
 * non-zero integer as true.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace TelviTix.Settings
{
    public class DatabaseSettings : SettingsSection
    {
        public DatabaseSettings()
        {
            Add("server", "");
            Add("database", "");
            Add("user", "");
            Add("password", "");
            Add("timeout", 0);
            Add("security", 0);
        }

        /// <summary>
        /// Placeholders in order: Security, Password, User, Database, Server, Timeout. With the
        /// defaults the result is "Integrated Security=false;Password=;User
        /// ID=;Database=;Server=;Connection Timeout=0".
        /// </summary>
        private static readonly String _ConnectionStringTemplate = "Integrated Security={0};Password={1};User ID={2};Database={3};Server={4};Connection Timeout={5}";

        [DescriptionAttribute("Server Name")]
        public String Server
        {
            get { return (String)this["server"]; }
            set { this["server"] = value; }
        }

        [DescriptionAttribute("Database Name")]
        public String Database
        {
            get { return (String)this["database"]; }
            set { this["database"] = value; }
        }

        [DescriptionAttribute("User's Name")]
        public String User
        {
            get { return (String)this["user"]; }
            set { this["user"] = value; }
        }

        [DescriptionAttribute("User's Password")]
        public String Password
        {
            get { return (String)this["password"]; }
            set { this["password"] = value; }
        }

        [DescriptionAttribute("Connection Timeout")]
        public Int32 Timeout
        {
            // Parsing the text accepts either a stored int or its string form; text that is not an
            // integer throws FormatException.
            get { return XmlConvert.ToInt32(this["timeout"].ToString()); }
            set { this["timeout"] = value; }
        }

        [DescriptionAttribute("Integrated Security")]
        public bool Security
        {
            get { return XmlConvert.ToInt32(this["security"].ToString()) == 0 ? false : true; }
            set { this["security"] = value ? 1 : 0; }
        }

        [Browsable(false)]
        public String ConnectionString
        {
            get
            {
                // Values go into the template as they are, with no quoting.
                return String.Format(_ConnectionStringTemplate,
                    Security ? "true" : "false", Password, User, Database, Server, Timeout);
            }
        }
    }
}
