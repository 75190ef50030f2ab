using System;
using System.Collections.Generic;
using System.Linq;

namespace TelviTix.Device.Communication.SPI
{ 
    public class Validator
    {
        /// <summary>
        /// A sent or received packet with its connection flag and the time it was recorded.
        /// </summary>
        protected class Message
        {
            public spiMessage SpiMessage;
            public bool Connected;
            public DateTime Timestamp;

            public Message ()
	        {
                Timestamp = DateTime.Now;
	        }
        }

        protected List<Message> _sendMessage = new List<Message>();
        protected List<Message> _receiveMessage = new List<Message>();

        /// <summary>
        /// Each list keeps only the newest 20 entries; the oldest one is dropped when a new one is
        /// added.
        /// </summary>
        private const int maxMessagesSend = 20;
        private const int maxMessagesRecv = 20;
        private const int maxNullValues = 10;
        /// <summary>
        /// Counts keep-alive failures in a row; a success resets it to 0.
        /// </summary>
        int _countErrorsKeepAlive = 0;

        /// <summary>
        /// TimeDiff zwischen aktueller Zeit und dem letzten Package im Send Puffer.
        /// </summary>
        /// <returns></returns>
        public int TimeDiffLastPackagesSend()
        {
            // With nothing sent yet, returns int.MaxValue so a time-based check treats it as long
            // ago and sends.
            if (_sendMessage.Count < 1)
            {
                return (int.MaxValue);
            }

            TimeSpan msTime = DateTime.Now.Subtract(_sendMessage.Last().Timestamp);
            // Whole milliseconds since the last recorded send, cast to int.
            return ((int)msTime.TotalMilliseconds);
        }

         /// <summary>
        /// gültigkeit des keep alive packages
        /// </summary>
        public bool ValidKeepAlive
        {
            get
            {
                
                // One failure is tolerated; two in a row make it invalid until a success is
                // recorded.
                return (_countErrorsKeepAlive < 2);
            }
            set
            {
                // Setting true resets the count; setting false adds one failure instead of storing
                // false.
                if (value)
                    _countErrorsKeepAlive = 0;
                else
                    _countErrorsKeepAlive += 1;
            }
        }

        /// <summary>
        /// add a send message to the list
        /// </summary>
        /// <param name="msg"></param>
        public void AddSendMessage(spiMessage msg, bool connected)
        {
            Message message = new Message();

            message.Connected = connected;
            message.SpiMessage = msg;
            _sendMessage.Add(message);

            // Once the count passes 20, the oldest entry is removed, so the list stays at 20.
            if (_sendMessage.Count() > maxMessagesSend)
                _sendMessage.RemoveAt(0);
        }
        /// <summary>
        /// add a receive message to the list
        /// </summary>
        /// <param name="msg"></param>
        public void AddReceiveMessage(spiMessage msg, bool connected)
        {
            Message message = new Message();

            message.Connected = connected;
            message.SpiMessage = msg;
            _receiveMessage.Add(message);

            if (_receiveMessage.Count() > maxMessagesRecv)
                _receiveMessage.RemoveAt(0);
       }

        /// <summary>
        /// Prüft die Gültigkeit des keep alive package
        /// </summary>
        /// <returns>true wenn das keep alive package gültig ist</returns>
        public bool ValidateKeepAlivePackages()
        {
            return (ValidKeepAlive);
        }

        /// <summary>
        /// Gibt an, ob der zuletzt registrierte Send Package connected war
        /// </summary>
        public bool Connected
        {
            get
            {
                // With nothing sent yet, the link counts as connected.
                if (_sendMessage.Count <= 0)
                    return (true);

                return (_sendMessage.Last().Connected);
            }
        }

    }

}
