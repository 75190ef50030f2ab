/*
 * Holds one log entry with its text, severity, optional tag and detail, stamps it with the local
 * time at construction, and formats it as one line for writers.
 */
using System;

namespace LogUtility
{
    public class Message
    {
        protected string _message;
        protected Level _level;
        protected string _customLevel;
        /// <summary>
        /// Set when the object is created, so the time shows creation, not writing.
        /// </summary>
        protected DateTime _timestamp = DateTime.Now;
        protected string _detail;

        public string Content
        {
            get
            {
                return this._message;
            }
        }

        public Level Level
        {
            get
            {
                return this._level;
            }
        }

        public string CustomLevel
        {
            get
            {
                return this._customLevel;
            }
        }

        public string Detail
        {
            get
            {
                return this._detail;
            }

            set
            {
                this._detail = value;
            }
        }

        public Message(string message, Level level, string tagName)
        {
            this._message = message;
            this._level = level;
            this._customLevel = tagName;
        }

        public Message(string message)
        {
            // Level stays at its default, Debug, and the tag and detail stay null.
            this._message = message;
        }

        public override string ToString()
        {
            // The hh format is a 12-hour clock with no AM/PM, so 2:05:09 PM gives "02:05:09 ::
            // Warn :: text"; the detail and the tag are left out.
            return _timestamp.ToString("hh:mm:ss") + " :: " + this._level + " :: " + this._message;
        }
    }
}
