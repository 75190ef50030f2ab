/*
 * Polls once per second on a background thread, using WMI, for two kinds of attached device: a
 * virtual COM port matched by its description and a USB device matched by its PnP ID. It raises
 * CommChange whenever either presence flag differs from the previous poll. State is one shared
 * CommChangeEventArgs object that the worker thread changes and passes to every handler. The class
 * is a lazily created singleton, and polling runs only between StartListen and StopListen.
 */
#define _TRACE_

using System;
using System.Management;
using System.Threading;

namespace TelviTix.Device.Communication
{
    public class CommSelector
    {

        private System.Threading.Thread _worker;
        /// <summary>
        /// Loop flag read by DoWork on each pass; StopListen clears it, and the loop ends after its
        /// current pass.
        /// </summary>
        private bool _threadRunning = false;
        public EventHandler<CommChangeEventArgs> CommChange;
        private static CommSelector _instance = null;

        /// <summary>
        /// The first call creates the instance, and later calls return that same object.
        /// </summary>
        public static CommSelector Instance()
        {
            if (_instance == null)
                _instance = new CommSelector();
            return _instance;
        }

        public CommChangeEventArgs State = new CommChangeEventArgs();

        private CommSelector()
        {
        }

        public void StartListen()
        {
            this._threadRunning = true;

            _worker = new System.Threading.Thread(new System.Threading.ThreadStart(DoWork));
            //background property for GUI Thread: if it's set to false, the thread will be keep alive when closing the GUI
            _worker.IsBackground = true;

            _worker.Start();
        }

        public void StopListen()
        {
            this._threadRunning = false;
        }

        /// <summary>
        /// COM is checked only while no SPI device is seen, and SPI only while no COM port is seen,
        /// so once one is detected the other keeps its last value until the first disappears.
        /// </summary>
        public void DoWork()
        {
            while (this._threadRunning)
            {
                if (this._threadRunning && !State.IsSpi)
                    State.IsCom = CheckCom();

                if (this._threadRunning && !State.IsCom)
                    State.IsSpi = CheckSpi();

                // The event fires before IsLastCom is updated, so handlers can compare IsCom with
                // IsLastCom to see the transition.
                if (State.IsCom != State.IsLastCom)
                {
                    this.OnCommConnected(State);
                    State.IsLastCom = State.IsCom;
                }

                // If a COM port vanishes and an SPI device appears in the same pass, the event
                // fires twice with the same State object.
                if (State.IsSpi != State.IsLastSpi)
                {
                    OnCommConnected(State);
                    State.IsLastSpi = State.IsSpi;
                }


                // Because of this sleep, StopListen can take about a second plus query time to end
                // the loop.
                Thread.Sleep(1000);
            }

            this._threadRunning = false;
        }

        protected bool CheckCom()
        {
            // Returns true on the first result found; the using blocks dispose the searcher and
            // collection on that early return.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\cimv2", "SELECT DeviceID FROM Win32_PnPEntity WHERE Description='AVR MEGA Virtual Com Port'"))
            using (ManagementObjectCollection found = searcher.Get())
            foreach (ManagementObject mo in found)
            {
                return true;
            }
            return false;
        }

        protected bool CheckSpi()
        {
            // [_] matches a literal underscore, since a bare _ in a WQL LIKE pattern matches any
            // single character.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\cimv2", "SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE '%USB\\\\VID[_]16C0&PID[_]0480%'"))
            using (ManagementObjectCollection found = searcher.Get())
            foreach (ManagementObject mo in found)
            {
                return true;
            }
            return false;
        }

        protected void OnCommConnected(CommChangeEventArgs args)
        {
            // Handlers run synchronously on the worker thread, not on a UI thread.
            if (CommChange != null)
            {
                CommChange(this, args);
            }

        }
    }
}
