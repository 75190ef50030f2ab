/*
 * Keeps a rolling record of the last 20 sent and 20 received packages, each stamped with its
 * creation time and a connected flag. The newest send decides Connected and the time since the
 * last send. Keep-alive health is a separate failure counter that callers set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelviTix.Device.Communication.COM
{
    public class Validator
    {
        protected class Message
        {
            public comMessage SpiMessage;
            public bool Connected;
            public DateTime Timestamp;

            public Message()
            {
                Timestamp = DateTime.Now;
            }
        }

        protected List<Message> _sendMessage = new List<Message>();
        protected List<Message> _receiveMessage = new List<Message>();
        const int maxMessagesSend = 20;
        const int maxMessagesRecv = 20;
        const int maxNullValues = 10;
        private int _countErrorsKeepAlive = 0;



        public int TimeDiffLastPackagesSend()
        {
            // Returns int.MaxValue when nothing has been sent, otherwise whole milliseconds since
            // the newest send.
            if (_sendMessage.Count < 1) return int.MaxValue;
            else return (int)DateTime.Now.Subtract(_sendMessage.Last().Timestamp).TotalMilliseconds;
        }


        /// <summary>
        /// Stays valid while fewer than two failures in a row are recorded: setting false twice
        /// makes it invalid, and a single true resets the count to 0.
        /// </summary>
        public bool ValidKeepAlive
        {
            get { return _countErrorsKeepAlive < 2; }

            set
            {
                if (value) _countErrorsKeepAlive = 0;
                else _countErrorsKeepAlive++;
            }
        }

        public void AddSendMessage(comMessage msg, bool connected)
        {
            Message message = new Message();
            message.Connected = connected;
            message.SpiMessage = msg;
            _sendMessage.Add(message);
            // The 21st entry pushes out the oldest, so the list never holds more than 20; the
            // receive list below follows the same rule.
            if (_sendMessage.Count() > maxMessagesSend)
                _sendMessage.RemoveAt(0);
        }

        public void AddReceiveMessage(comMessage msg, bool connected)
        {
            Message message = new Message();
            message.Connected = connected;
            message.SpiMessage = msg;
            _receiveMessage.Add(message);
            if (_receiveMessage.Count() > maxMessagesRecv)
                _receiveMessage.RemoveAt(0);
        }

        public bool ValidateKeepAlivePackages()
        {
            return ValidKeepAlive;
        }

        public bool Connected
        {
            // With no send history, the link counts as connected.
            get { return _sendMessage.Count <= 0 || _sendMessage.Last().Connected; }
        }
    }
}
