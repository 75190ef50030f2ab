/*
 * Collects log messages in one lazily created shared Log: each static level method builds a
 * Message with an empty tag and passes it to Add, which keeps it in memory and hands it to a File
 * writer.
 */
using System;
using System.Collections.Generic;
using LogUtility.Writer;

namespace LogUtility {
    public class Log {
        protected static Log _instance;

        protected List<Message> _logs = new List<Message>();

        protected File _file = new File();

        private Log() {

        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards.
        /// </summary>
        public static Log GetInstance() {
            if (_instance == null) {
                _instance = new Log();
            }

            return _instance;
        }

        public static void Debug(string message) {
            Add(new Message(message: message, level: Level.Debug, tagName: ""));
        }

        /// <summary>
        /// Fills the {0} placeholder, so ("count {0}", 3) logs "count 3".
        /// </summary>
        public static void Debug(string messageFormat, string value) {
            Debug(string.Format(messageFormat, value));
        }

        public static void Debug(string messageFormat, int value) {
            Debug(string.Format(messageFormat, value));
        }

        public static void Warn(string message) {
            Add(new Message(message: message, level: Level.Warn, tagName: ""));
        }

        public static void Info(string message) {
            Add(new Message(message: message, level: Level.Info, tagName: ""));
        }

        /// <summary>
        /// Only ex.Message is recorded, not the stack trace or inner exceptions.
        /// </summary>
        public static void Exception(Exception ex) {
            Add(new Message(message: ex.Message, level: Level.Exception, tagName: ""));
        }
        /// <summary>
        /// Stores the message in the list before passing it to the file writer.
        /// </summary>
        public static void Add(Message message) {
            Log log = GetInstance();
            log._logs.Add(message);
            log._file.AddMessage(message);
        }
    }
}
