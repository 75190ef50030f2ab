/*
 * Modal window that runs a firmware transfer through Bootloader2 on a given serial port and shows
 * its progress and status text. The constructor subscribes to the transfer's progress and message
 * events, and ShowDialog(file, lampConnected) starts SendFile before the window opens. Both
 * handlers marshal their work onto the window's dispatcher: the progress handler asynchronously
 * and the message handler blocking. The window closes itself once all bytes are processed, or when
 * Cancel stops the transfer.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using TelviTix.Device.Bootloader;
using System.IO.Ports;
using System;

namespace TelviTix.Dialog
{
	public partial class Bootloader : Window
	{
        protected TelviTix.Device.Bootloader.Bootloader2 _boot;
        protected bool _finished;


        public Bootloader(SerialPort port)
		{
			this.InitializeComponent();
            _boot = new Device.Bootloader.Bootloader2(port);
            _boot.UpdateWorker += new EventHandler<UpdateStateEventArgs>(OnUpdateWorker);
            _boot.MessageWorker += new EventHandler<UpdateStateEventArgs>(OnMessageWorker);
		}

        public bool ShowDialog(string file, bool lampConnected)
        {
            // SendFile is called before the window is shown. The method returns true whatever the
            // outcome of the transfer.
            _boot.SendFile(file, lampConnected);
            this.ShowDialog();
            return true;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Progress starts indeterminate. The progress handler sets Maximum and Value but does
            // not reset this flag.
            progress.IsIndeterminate = true;            
        }
        
        protected void OnUpdateWorker(object sender, UpdateStateEventArgs args)
        {

            progress.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate(object a)
            {
                progress.Maximum = args.BytesToProcess;
                progress.Value = args.ProcessedBytes;
                // The percentage is truncated. For example, 512 of 2048 bytes gives 100/2048*512 =
                // 25, shown as "25%".
                progressPercent.Content = ((int)((100.0 / args.BytesToProcess) * args.ProcessedBytes)).ToString() + "%";
                // Reaching the total closes the dialog, which ends the modal ShowDialog call.
                if (args.BytesToProcess == args.ProcessedBytes)
                {
                    this.Close();
                }
                return null;
            }), null);

        }

        protected void PrintMessage(string msg)
        {
            // The message is wrapped in a TextBlock so that long text wraps inside the label.
            LblState.Content = new System.Windows.Controls.TextBlock() { Text = msg, TextWrapping = System.Windows.TextWrapping.Wrap};
        }

        protected void OnMessageWorker(object sender, UpdateStateEventArgs args)
        {
            // Invoke blocks the raising thread until the label is updated.
            this.Dispatcher.Invoke(new Action(() =>
            {
                switch (args.Type)
                {
                    // Only this case also turns the label text dark red. No later message resets
                    // the colour.
                    case UpdateStateEventArgs.MessageType.FinishUpdateFailure:
                        LblState.Foreground = Brushes.DarkRed;
                        this.PrintMessage(Translate.GetString("FirmwareUpdate004"));
                        break;
                    case UpdateStateEventArgs.MessageType.EnterBootloaderFailure:
                        this.PrintMessage(Translate.GetString("FirmwareUpdate001"));
                        break;
                    case UpdateStateEventArgs.MessageType.EnterBootloaderStart:
                        this.PrintMessage(Translate.GetString("FirmwareUpdate002"));
                        break;
                    case UpdateStateEventArgs.MessageType.EnterBootloaderSuccess:
                        this.PrintMessage(Translate.GetString("FirmwareUpdate003"));
                        break;
                    // Per-page results leave the current status text unchanged.
                    case UpdateStateEventArgs.MessageType.ProcessPageSuccess:
                    case UpdateStateEventArgs.MessageType.ProcessPageFailure:
                        break;
                    default:
                        // Message types not mapped above show the event's own Message text without
                        // translation.
                        LblState.Content = args.Message;
                        break;   
                }
            }));
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Stops the transfer before closing the window.
            _boot.Stop();
            this.Close();
        }
        
    }
}
