/*
 * Subscribes to WMI creation events for Win32_USBControllerDevice, which WMI checks every 10
 * seconds, and writes a console line for each one that arrives.
 */
using System;
using System.Management;

namespace TelviTix.Device.Communication.COM
{
    class EventWatchdog
    {
        private ManagementEventWatcher _watcher;

        public EventWatchdog()
        {
            var Scope = new ManagementScope("root\\CIMV2");
            Scope.Options.EnablePrivileges = true;

            try
            {
                var Query = new WqlEventQuery();
                Query.EventClassName = "__InstanceCreationEvent";
                Query.WithinInterval = new TimeSpan(0, 0, 10);
                Query.Condition = "TargetInstance ISA 'Win32_USBControllerDevice' ";
                _watcher = new ManagementEventWatcher(Scope, Query);

                _watcher.EventArrived += (HandleEvent);

                // Watching begins inside the constructor; if any setup step throws, the exception
                // is swallowed and no events are delivered.
                _watcher.Start();
            }
            catch {}


        }

        private void HandleEvent(object sender, EventArrivedEventArgs e)
        {
            Console.WriteLine("Event arrived !");
        }
    }
}
