/*
 * Holds one logger flag, tempratureEnabled, which defaults to false and is read through
 * Convert.ToBoolean, so either a bool or its text is accepted.
 */
using System;

namespace TelviTix.Settings
{
    public class LoggerSettings : SettingsSection
    {
        public LoggerSettings()
        {
            Add("tempratureEnabled", false);
        }

        public bool TempratureEnabled
        {
            get { return Convert.ToBoolean(this["tempratureEnabled"]); }
            set { this["tempratureEnabled"] = value; }
        }
    }
}
