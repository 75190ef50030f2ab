/*
 * Connects a device model (lamps holding nodes of data points) to a diagram control and a
 * color-changer control, and drives the lamp hardware over whichever COM or SPI link the comm
 * selector reports. The constructor hooks the control events and sets up five DispatcherTimers: a
 * 75 ms time-marker timer for playback, a one-minute temperature logger, 2 s keep-alive and
 * state-polling timers, and a 75 ms sender that flushes buffered slider values. Loading from and
 * saving to the lamp run on a BackgroundWorker, and each worker hands back to the UI thread
 * through Dispatcher.BeginInvoke(UpdateProgress), which re-enables the window, restores master
 * mode and restarts the state timer. The state timer polls the connection, starts a one-time
 * initial read from the lamp, and drops or restores master mode as the lamp goes away and comes
 * back. Each lamp operation first calls InitLampOperation or InitByLamp so that a fresh worker and
 * a fresh wait dialog exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics;
using LogUtility;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Reflection;
using System.Management;

using TelviTix.Dialog;
using TelviTix.Device;
using TelviTix.Diagram;
using TelviTix.Settings;
using TelviTix.Device.Connector;
using TelviTix.Device.Communication;
using TelviTix.Device.Communication.COM;
using Com = TelviTix.Device.Connector.Com;

namespace TelviTix
{  
    public partial class Window1 : Window
    {
   
        /// <summary>
        /// device instance with list of lamps
        ///      lamp->List(Node)
        ///                 node -> List(Datapoints)
        ///                 node -> List(Datapoints)
        /// 
        /// Device->Lamp->Node->Points[]
        ///                 ->ElmeVia  
        /// </summary>
        public Device.Device Device
        {
            get { return _device; }
            set { _device = value; }
        }
        /// <summary>
        /// Created with the window so that timer and event handlers can dereference Device before
        /// any project or lamp data exists; every load path in this window calls Load on this same
        /// instance.
        /// </summary>
        private Device.Device _device = new Device.Device();

        /// <summary>
        /// Replaced by a new instance before each lamp operation, because a closed WPF window
        /// cannot be shown again.
        /// </summary>
        private WaitScreen _waitDlg = new WaitScreen();

        /// <summary>
        /// Background worker for saving and loading in/from lamp
        /// </summary>
        public BackgroundWorker _spiWorker = new BackgroundWorker();

        /// <summary>
        /// Time marker timer for material view
        /// </summary>
        protected DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Keep-alive ticks are started only through StartKeepAliveTimer, which does nothing unless
        /// the SPI interface is active.
        /// </summary>
        protected DispatcherTimer _timerKeepAlive = new DispatcherTimer();
        /// <summary>
        /// Fires once a minute but logs only while the lamp preview checkbox is checked.
        /// </summary>
        protected DispatcherTimer _timerLogger = new DispatcherTimer();
        /// <summary>
        /// Polls connection state every 2 s; it is stopped during lamp transfers and restarted by
        /// UpdateProgress or when the bootloader dialog closes.
        /// </summary>
        protected DispatcherTimer _timerState = new DispatcherTimer();
        /// <summary>
        /// Runs for the window's lifetime and sends any value waiting in _channelPreviewValues, so
        /// rapid slider movement produces at most one send per channel per 75 ms.
        /// </summary>
        protected DispatcherTimer _timerSendPreviewColor = new DispatcherTimer();
		
        /// <summary>
        /// Index of the lamp that gets its color on the next time-marker tick; it cycles from 0 up
        /// to Lamps.Count and then wraps.
        /// </summary>
        protected int _timerCounter;
        /// <summary>
        /// False pauses the marker's advance, but the timer keeps ticking and keeps sending colors
        /// for the frozen timestamp.
        /// </summary>
        protected bool _timerPlay = true;
        /// <summary>
        /// Amount added to the diagram's time-marker timestamp on each 75 ms tick.
        /// </summary>
        protected int _timerStepWidth = 50;
        /// <summary>
        /// Written by the worker thread in LoadFromDevice/SaveInLamp and read by UpdateProgress on
        /// the UI thread once the worker has queued it.
        /// </summary>
        private bool _error;
        /// <summary>
        /// Master-mode state to bring back after a lamp transfer, or after the lamp drops out and
        /// reconnects.
        /// </summary>
        protected bool _lastMasterModeState;
        /// <summary>
        /// Playback flag saved while the lamp is disconnected, and restored when it returns.
        /// </summary>
        protected bool _lastTimerPlay;
        /// <summary>
        /// Output-source position saved while the lamp is disconnected, and restored when it
        /// returns.
        /// </summary>
        protected int _lastOutputSource;
        /// <summary>
        /// Slots 0-3 buffer LED channels 1-4 and slot 4 the T5 channel; -1 means nothing is pending
        /// for that slot.
        /// </summary>
        protected int[] _channelPreviewValues = new int[5];
        /// <summary>
        /// Countdown that lets the state timer call InitByLamp at most once: it goes from 1 to 0 on
        /// the first qualifying tick and then stays at 0.
        /// </summary>
        protected int _initByLamp = 1;
	    /// <summary>
	    /// Tracks whether lamp 0's white channel is currently above zero during playback, so a
	    /// switch-on is detected only on the rising edge.
	    /// </summary>
	    private bool _lamp1TurnOn;
        /// <summary>
        /// Same rising-edge tracking as _lamp1TurnOn, for lamp 1.
        /// </summary>
        private bool _lamp2TurnOn;
        /// <summary>
        /// Set on any detected switch-on; the next state tick consumes it and skips one temperature
        /// update.
        /// </summary>
        private bool _lampTurnOn;
        private System.Windows.Controls.ToolTip _toolTip = new System.Windows.Controls.ToolTip();
      
        /// <summary>
        /// Init main window
        /// </summary>
        public Window1()
        {
            // Must run first, because every following line touches named XAML controls.
            InitializeComponent();
	
            //Set title with version 
            System.Version version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            
            // The XAML title acts as a format string, and its {0} placeholder receives the entry
            // assembly's version.
            this.Title = String.Format(this.Title, version.ToString());

            // observe the COM and SPI interface for chnage the state
            CommSelector.Instance().CommChange += new EventHandler<CommChangeEventArgs>(OnCommChange);   
            // Listening starts only after the handler is attached, so the first interface change
            // cannot be missed.
            CommSelector.Instance().StartListen();

            //Init SPI
            Log.Debug("SPI - Connect()");
            
            //Init Colors and building seak list and enable form when updating
            ColorChangerUC.IsEnabled = false;

            //Time marker material view       
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 75);
            // Not started here; TimerMarkerPlay_Click starts it.
            _timer.Tick += new EventHandler(timerTimeMarker_Tick);
            
            //Time logger to log temperatures to a logfile
            _timerLogger.Interval = new TimeSpan(0, 0, 1, 0, 0);
            _timerLogger.Tick += new EventHandler(timerLogger_Tick);
            // Runs from start-up; its tick returns early unless the preview checkbox is checked.
            _timerLogger.Start();

            //Time keepalive for call spi function getXXX
            _timerKeepAlive.Interval = new TimeSpan(0, 0, 2);
            // Left stopped here; master-mode paths start it through StartKeepAliveTimer.
            _timerKeepAlive.Tick += new EventHandler(timerKeepAlive_Tick);

            //Time status for call spi function getXXX and UI status handling
            _timerState.Interval = new TimeSpan(0, 0, 2);
            _timerState.Tick += new EventHandler(timerState_Tick);
            // Starts polling now, so the first connection check happens about 2 s after
            // construction.
            _timerState.Start();


            // Mark all five preview slots as empty, so the first preview ticks send nothing.
            for (int i = 0; i < 5; i++)
            {
                _channelPreviewValues[i] = -1;
            }

            _timerSendPreviewColor.Interval = new TimeSpan(0, 0, 0, 0, 75);
            _timerSendPreviewColor.Tick += new EventHandler(TimerSendPreviewColor_Tick);
            // Always running; a tick with every slot at -1 does no I/O.
            _timerSendPreviewColor.Start();   


            //Add event handler for Controls
            ColorChangerUC.LampPreview.Click += new RoutedEventHandler(LampPreview_Click);


            // Channels 1-4 share one handler that tells them apart by the slider's Name; channel 5
            // goes to the T5 handler instead.
            ColorChangerUC.SliderChannel1.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ColorSlider_Change);
            ColorChangerUC.SliderChannel2.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ColorSlider_Change);
            ColorChangerUC.SliderChannel3.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ColorSlider_Change);
            ColorChangerUC.SliderChannel4.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ColorSlider_Change);
            ColorChangerUC.SliderChannel5.ValueChanged += new RoutedPropertyChangedEventHandler<double>(T5Slider_Change);
            ColorChangerUC.TimeMarkerSpeed.ValueChanged += new RoutedPropertyChangedEventHandler<double>(TimeMarkerSpeed_ValueChanged);  
            ColorChangerUC.OutputSource.StateChanged += new RoutedPropertyChangedEventHandler<int>(OutputSource_Change);
            ColorChangerUC.SpotListBox.SelectionChanged += new SelectionChangedEventHandler(SpotListBox_SelectionChanged);



            Logger.Init(null);

            // The grid shows or hides itself from the stored diagram setting; MenuItem_Click_2
            // repeats these three lines after the settings change.
            testDia.Grid.Visibility = (ApplicationSettings.Instance().DiagrammSettings.ShowGrid == true) ? Visibility.Visible : Visibility.Hidden;
            // SpacingTime is multiplied by 60 before dividing; for example, MaximumX 86400 with
            // SpacingTime 60 gives 86400 / 3600 = 24 columns.
            testDia.Grid.NumberOfElementsX = testDia.MaximumX / (ApplicationSettings.Instance().DiagrammSettings.SpacingTime * 60);
            // Row count is the Y range divided by the intensity spacing; for example, 100 / 10
            // gives 10 rows.
            testDia.Grid.NumberOfElementsY = (testDia.MaximumY / ApplicationSettings.Instance().DiagrammSettings.SpacingIntensity);

            // Play, pause and stop control the time-marker timer that plays the diagram back on
            // the lamps.
            ColorChangerUC.TimerMarkerPause.Click += new RoutedEventHandler(TimerMarkerPause_Click);
            ColorChangerUC.TimerMarkerPlay.Click += new RoutedEventHandler(TimerMarkerPlay_Click);
            ColorChangerUC.TimerMarkerStop.Click += new RoutedEventHandler(TimerMarkerStop_Click);
            
            //init device     
            TelviTix.Device.Connector.NewDefault.GetMenuItems(MenuNew);

           
            //evtl. eventhandler bei menuitem hinzufuegen wenn keine untermenu items definiert :D
            foreach (MenuItem item in MenuNew.Items)
            {
                // Both submenu items and top-level items under MenuNew get MenuItem_Click, which
                // acts only on items whose Name starts with "New".
                foreach (MenuItem subItem in item.Items)
                {
                    subItem.Click += new RoutedEventHandler(MenuItem_Click);
                }

                // A top-level item gets the handler as well, so a template entry that has no
                // submenu still loads when clicked.
                item.Click += new RoutedEventHandler(MenuItem_Click);
            }

            // With exactly one device template there is nothing to choose, so it is loaded
            // straight away by calling the click handler with that item as sender and no event
            // args.
            if (MenuNew.Items.Count == 1)
            {
                MenuItem_Click(MenuNew.Items[0], null);
            }

            // Either context entry rebinds the diagram and color lists through InitDataSources.
            ColorChangerUC.ContextLED.Click += new RoutedEventHandler(MenuItemColorChanger_Click);
            ColorChangerUC.ContextT5.Click += new RoutedEventHandler(MenuItemColorChanger_Click);
        }

        /// <summary>
        /// Set the cultur info language for string localization
        /// </summary>
		private void SetLanguage()
		{
            // A stored language equal to the enum's default value counts as "not chosen yet" in
            // the check below.
            OtherSettings.Languages lang = ApplicationSettings.Instance().OtherSettings.Language;

			//guess culture for first call
            if (lang == default(OtherSettings.Languages) && System.Globalization.CultureInfo.CurrentCulture.Name == "de-DE")
            {
                // On first use a German operating-system culture selects German, and every other
                // culture keeps the default.
                lang = OtherSettings.Languages.DE;
            }
		
			// Only DE maps to German; EN and any other value fall through to English.
			switch(lang)
			{				
				case OtherSettings.Languages.DE:
					Translate.LanguageCode = "de-DE";
					break;
				case OtherSettings.Languages.EN:
					Translate.LanguageCode = "en-EN";
					break;
				default:					
					Translate.LanguageCode = "en-EN";
					break;
			}

            Utility.GetVisualTreeInfo(this);
        }

        private void MenuItemColorChanger_Click(object sender, RoutedEventArgs e)
        {
            InitDataSources();
        }

        /// <summary>
        /// Time marker step width in ms
        /// </summary>
        public double StepWidth
        {
            get
            {
                return _timerStepWidth;
            }

            set
            {
                // The cast truncates toward zero, so 37.9 becomes a step of 37.
                _timerStepWidth = (int) value;
            }
        }
      
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Bindings in the XAML resolve against the window itself, for example StepWidth and
            // Device.
            this.DataContext = this;

            // The language is applied once the window has loaded, and again by InitDataSources and
            // after settings changes.
            SetLanguage();
        }

        private void testDia_DeselectNode(object sender, RoutedEventArgs e)
        {
        }
       
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;


            // Template items are named "New" plus a numeric id; for example, "New3" becomes "3",
            // and GetFileById(3) returns the template file.
            if (item.Name.StartsWith("New"))
            {
                string fileName = item.Name.Replace("New", "");
                // Convert.ToInt32 throws FormatException if anything other than digits remains
                // after "New" is removed.
                fileName = TelviTix.Device.Connector.NewDefault.GetFileById(Convert.ToInt32(fileName));

                // Loading replaces the device contents from the template, and InitDataSources then
                // rebinds the diagram and lists to the new lamps and colors.
                Device.Load(new Device.Connector.NewDefault(fileName));
                InitDataSources();
            }
            else
            {
                switch (item.Name)
                {
                    case "Save":
                        {
                            // Configure save file dialog box
                            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                            // The dialog fields only set defaults; nothing is written unless
                            // ShowDialog returns true.
                            dlg.FileName = "project"; // Default file name
                            dlg.DefaultExt = ".xml"; // Default file extension
                            dlg.Filter = "Lamp Project (.xml)|*.xml"; // Filter files by extension

                            // Show save file dialog box
                            Nullable<bool> result = dlg.ShowDialog();

                            // Process save file dialog box results 
                            if (result == true)
                            {
                                // Save document 
                                var connector = new SaveFile(this.Device.Version);

                                // The device serializes into a SaveFile connector built for its
                                // own Version, and WriteFile then puts that content on disk.
                                this.Device.Save(connector);
                                connector.WriteFile(dlg.FileName);
                            }
                        }
                        break;
                    case "Load":
                        {
                            // Configure open file dialog box
                            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                            dlg.FileName = "project"; // Default file name
                            dlg.DefaultExt = ".xml"; // Default file extension
                            dlg.Filter = "Lamp Project (.xml)|*.xml"; // Filter files by extension

                            // Show open file dialog box
                            Nullable<bool> result = dlg.ShowDialog();

                            // Process open file dialog box results 
                            if (result == true)
                            {
                                // Load the drawing from the file name
                                var connector = new LoadFile();
                                // The connector holds the path, and Device.Load pulls the project
                                // through it; the views are rebound afterwards whatever Load
                                // returned.
                                connector.FileName = dlg.FileName;

                                this.Device.Load(connector);
                                InitDataSources();
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            // Runs for every menu item, including cancelled dialogs and names that match no case.
            testDia.Redraw();
        }
      
        private void New_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void ColorChangerUC_ColorChanged(object sender, RoutedPropertyChangedEventArgs<ElmeVia> e)
        {
            // Color changes are ignored while no diagram node is selected.
            if (testDia.SelectedNode == null)
            {
                return;
            }

            ((Device.Node)testDia.SelectedNode.DataSource).ElmeVia = e.NewValue;
            // The node's data has changed, so its visual is refreshed by hand.
            testDia.SelectedNode.Refresh();
        }

        private void testDia_SelectNode(object sender, RoutedEventArgs e)
        {
            Device.Node node = (Device.Node)testDia.SelectedNode.DataSource;

            // Selecting the node's lamp in the list also fires SpotListBox_SelectionChanged, which
            // highlights that lamp's line in the diagram.
            ColorChangerUC.SpotListBox.SelectedItem = node.Parent;


            // T5 lamps have no color area, so the picker is disabled and left untouched for them.
            if (node.Parent.Type == Lamp.Types.T5)
            {
                ColorChangerUC.IsEnabledColorArea = false;
                return;
            }
            else
            {
                ColorChangerUC.IsEnabledColorArea = true;
            }

            // Nodes carrying the T5 placeholder color are kept out of the LED color picker.
            if (node.ElmeVia.Name != ElmeVias.T5Lamp.Name)
            {
                ColorChangerUC.ColorPicker.SelectedColor = node.ElmeVia;
            }
        }

        private void LoadFromLamp()
        {
            // Expects InitLampOperation to have just created a fresh _spiWorker, because DoWork is
            // attached with += here.
            _waitDlg.Type = WaitScreen.Types.Load;
            _waitDlg.Show();

            //disable form
            this.IsEnabled = false;

              // The window stays disabled until UpdateProgress runs on the UI thread after the
              // load.
              _spiWorker.DoWork += delegate(object s, DoWorkEventArgs args)
              {

                  // A null connector makes LoadFromDevice pick COM or SPI from the active
                  // interface.
                  LoadFromDevice(s as BackgroundWorker, null);

              };

              // Completion is handled by the UpdateProgress call that LoadFromDevice queues, so
              // this handler is empty.
              _spiWorker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
              {
              };
              _spiWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Reset settings and  make new backgroundworker for saving and lodaing from lamp
        /// </summary>
        private void InitLampOperation()
        {
            // Saved before being forced off, so that UpdateProgress can turn master mode back on
            // after the transfer.
            _lastMasterModeState = this.Device.Communication.MasterMode;

            // Stops playback if it is running; otherwise this does nothing.
            TimerMarkerStop_Click(null, null);
            this.Device.Communication.MasterMode = false;

            // Keep-alives are suspended for the transfer; UpdateProgress restarts them if master
            // mode comes back.
            _timerKeepAlive.Stop();

            //build new wait dialog
            _waitDlg.Close();
            // A fresh dialog is needed because the previous one may already be closed; as an owned
            // window it stays above the main window.
            _waitDlg = new WaitScreen();
            _waitDlg.Owner = this;
           
            //prepair backgroundworker
            _spiWorker.Dispose();
            // A new worker drops every DoWork handler attached to the old one, so each operation
            // runs only its own work.
            _spiWorker = new BackgroundWorker();
            _spiWorker.WorkerReportsProgress = true;
            // The worker is created on the UI thread, so its progress events arrive there and may
            // touch the wait dialog.
            _spiWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;

            // Runs for every item here, so Info, TimeSync and FirmwareUpdate also stop playback
            // and switch master mode off; only the load and save paths go through UpdateProgress,
            // which restores it.
            InitLampOperation();

            switch (item.Name)
            {
                case "LoadLamp":
                    LoadFromLamp();
                    break;
                case "SaveLamp":
                   {
                       // Save follows the same pattern as load: show the dialog, disable the
                       // window, run on the worker, and let UpdateProgress re-enable everything.
                       _waitDlg.Type = WaitScreen.Types.Save;
                       _waitDlg.Show();

                       //disable form
                       this.IsEnabled = false;

                       _spiWorker.DoWork += delegate(object s, DoWorkEventArgs args)
                       {

                           SaveInLamp(s as BackgroundWorker);

                       };
                       _spiWorker.RunWorkerAsync();
                       break;
                   }
                case "InfoLamp":
                    {
                        _waitDlg.Type = WaitScreen.Types.Info;

                        // The info dialog is modal, so this handler waits until it closes.
                        Info des = new Info();
                        des.ShowDialog();
                        break;
                    }
                case "TimeSync":
                    // Time sync is sent only over COM and uses the PC's local clock.
                    if (CommSelector.Instance().State.IsCom)
                    {
                        ComTortarex.Instance.SetTime(DateTime.Now);
                    }
                    break;
                case "FirmwareUpdate":
                    // Remembers whether state polling was running, so a cancelled or invalid
                    // update can restart it.
                    bool needRestartState = _timerState.IsEnabled;
                    bool ready = true;

                    // Keeps polling ticks from running while the file is chosen and the update is
                    // underway.
                    _timerState.Stop();

                    Microsoft.Win32.OpenFileDialog op = new Microsoft.Win32.OpenFileDialog();
                    op.DefaultExt = ".bin";
                    op.Filter = Translate.GetString("FirmwareUpdateExtension");

                    var validater = new TelviTix.Device.Bootloader.FileValidator();

                    // False when the dialog is cancelled, and then nothing further is validated or
                    // flashed.
                    ready = op.ShowDialog().Value;

                    // A chosen file that fails validation shows a localized message with the file
                    // name and aborts the update.
                    if (ready && !validater.Validate(op.FileName))
                    {
                        System.Windows.MessageBox.Show(String.Format(Translate.GetString("Error004"), op.FileName));
                        ready = false;
                    }

                    if (ready)
                    {                       
                        // Casts to CommCOM; OnCommChange enables the FirmwareUpdate item only when
                        // it switches to COM and disables it when it switches to SPI.
                        var bl = new TelviTix.Dialog.Bootloader(((CommCOM)this.Device.Communication).Com);                       
                        bl.Owner = this;
                        bl.Closed += new EventHandler(dlgBoot_Closed);                   
                        
                        // Passes the lamp indicator state along with the image path; state polling
                        // restarts in dlgBoot_Closed, not here.
                        bl.ShowDialog(op.FileName, stateLamp.IsActive);

                        // Blocks the UI thread for one second after the bootloader dialog returns.
                        System.Threading.Thread.Sleep(1000);
                    }
                    else if (needRestartState)
                    {
                        // Polling resumes on cancel or failed validation only if it was running
                        // before.
                        _timerState.Start();
                    }


                    break;
                default:
                    break;
            }
        }

        void dlgBoot_Closed(object sender, EventArgs e)
        {
            // Restarts polling unconditionally once the bootloader window closes.
            _timerState.Start();
        }

        /// <summary>
        /// Load the data from lamp with SPI and update the application
        /// </summary>
        /// <param name="worker">instance for update progress</param>
        /// <param name="conn">connector to load with, or null to pick one by the active interface</param>
        private void LoadFromDevice(BackgroundWorker worker, TelviTix.Device.Connector.IConnector conn)
        {   
            // Runs on the worker thread; polling stays off until UpdateProgress or the error path
            // restarts it.
            _timerState.Stop();

            _error = false;

            // With no connector given, COM gets a Com connector and SPI gets a SpiConn; InitByLamp
            // passes its own init connectors instead.
            if (conn == null)
            {
                if (TelviTix.Device.Communication.CommSelector.Instance().State.IsCom)
                {
                    conn = new Com();
                }
                else if (TelviTix.Device.Communication.CommSelector.Instance().State.IsSpi)
                {
                    conn = new SpiConn();
                }
            }
            
            // The worker is attached through the concrete type that matches the current interface,
            // so the connector can report progress.
            if (TelviTix.Device.Communication.CommSelector.Instance().State.IsCom)
            {
                ((Com)conn).Worker = worker;
            }
            else if (TelviTix.Device.Communication.CommSelector.Instance().State.IsSpi)
            {
                ((SpiConn)conn).Worker = worker;
            }

            // A failed load sets _error for UpdateProgress; UpdateProgress itself is queued to the
            // UI thread with BeginInvoke and does not block the worker.
            if (!this.Device.Load(conn))
            {
                //Bad habit but i'm lazy
                MessageBox.Show("Error while reading from device...");
                _error = true;
            }

            //call "UpdateProgress()"
            this.Dispatcher.BeginInvoke(new UpdateProgressDelegate(UpdateProgress));
        }

        /// <summary>
        /// Backgroundworker progress for loading from lamp
        /// </summary>
        /// <param name="sender">  </param>
        /// <param name="e"> progress argument </param>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The worker's percentage is shown as text; for example, 42 becomes "42%".
            _waitDlg.progressPercent.Content = e.ProgressPercentage.ToString() + "%";
        }

        /// <summary>
        /// Delegate for saving thought SPI
        /// </summary>
        /// <param name="worker">Instance for progress</param>
        private void SaveInLamp(BackgroundWorker worker)
        {
            _error = false;

            // As in LoadFromDevice, polling is stopped during the write and restarted by
            // UpdateProgress.
            _timerState.Stop();

          
            Device.Connector.IConnector conn = null;

            if (TelviTix.Device.Communication.CommSelector.Instance().State.IsCom)
            {
                conn = new Com();
            }
            else if (TelviTix.Device.Communication.CommSelector.Instance().State.IsSpi)
            {
                conn = new SpiConn();
            }

            // Both connector types take the worker through IConnector, so progress reports reach
            // the wait dialog.
            conn.Worker = worker;

            //Bad habit but i'm lazy
            if (!this.Device.Save(conn))
            {
                // On failure the device's own LastError text is shown and _error is set for
                // UpdateProgress.
                MessageBox.Show(this.Device.LastError);
                _error = true;
            }

            //call "UpdateProgress()"
            this.Dispatcher.BeginInvoke(new UpdateProgressDelegate(UpdateProgress));
        }

        /// <summary>
        /// Delegate Type for UpdateProgress function
        /// </summary>
        public delegate void UpdateProgressDelegate();

        /// <summary>
        /// Update UI with CS, Moto and other stuff after load or save in lamp
        /// </summary>
        public void UpdateProgress()
        {
            // Error path: polling restarts, the output source goes back to position 0, and the
            // window is re-enabled; master mode is not restored and the views are not rebound.
            if (_error)
            {
                _timerState.Start();
                //Back to INITing state
                ColorChangerUC.OutputSource.Position = 0;
                this.IsEnabled = true;
                _waitDlg.Close();
                return;
            }
			
			//restore masterMode from before
			if(_lastMasterModeState)
            {
                // Waits 1.5 s on the UI thread before master mode is switched back on.
                System.Threading.Thread.Sleep(1500);
				this.Device.Communication.MasterMode = _lastMasterModeState;

                // Position 2 (time preview) starts from all lamps off; any other position re-sends
                // the current slider color, plus the T5 value if that slider is enabled.
                if (ColorChangerUC.OutputSource.Position == 2)
                {
                    this.Device.TurnOffAll();
                }
                else
                {
                    if (ColorChangerUC.EnableT5Slider)
	                {
                    	this.Device.SendChannelValueToT5((int)ColorChangerUC.SliderChannel5.Value);
	                }
		
                    this.Device.SendColorValueToSpots(ColorChangerUC.CurrentSliderColor);
                }
             
				
				//start keep alive timer
                StartKeepAliveTimer();
			}           
			
			// Reached after both successful loads and saves, and it undoes the disabling done
			// before the worker started.
			this.IsEnabled = true;
            _waitDlg.Close();
			
            _timerState.Start();
            // Rebinds the diagram and lists to the data that was just loaded or saved.
            InitDataSources();
        }

        /// <summary>
        /// Shut down all running timers
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops the timers that poll or talk to the device before the window closes.
            _timerKeepAlive.Stop();
            _timerLogger.Stop();
            _timerState.Stop();
            _timer.Stop();

            // Dispose does not cancel a worker that is still running.
            _spiWorker.Dispose();
            _waitDlg.Close();
        }

        /// <summary>
        /// Stop click on material view (also for style preview)
        /// </summary>
        private void TimerMarkerStop_Click(object sender, RoutedEventArgs e)
        {
            // Acts only while playback runs, so the calls made before lamp operations are harmless
            // when it is stopped.
            if (_timer.IsEnabled)
            {
                _timer.Stop();
                _timerPlay = false;
                // -1 lies outside the range 0 to MaximumX that playback uses for the marker.
                testDia.TimeMarkerTimestamp = -1;
                // Play stopped the keep-alives, so they are restarted here (SPI only).
                StartKeepAliveTimer();

                // Clears the picker selection that playback may have left behind.
                ColorChangerUC.ColorPicker.SelectedColor = null;

                // In time-preview mode, stopping also switches all lamps off.
                if (this.ColorChangerUC.OutputSource.Position == 2)
                {
                    this.Device.TurnOffAll();
                }
            }
        }

        private void TimerSendPreviewColor_Tick(object sender, EventArgs e)
        {
            // For example, if slider 2 moves to 120 and then 130 within one tick, slot 1 holds 130
            // and only one send of channel 2 = 130 happens; each slot is reset to -1 after
            // sending.
            for (int i = 0; i < 5; i++)
            {
                // Slots 0-3 go to the LED spots as channels 1-4; slot 4 goes to the T5 channel.
                if (_channelPreviewValues[i] >= 0 && i < 4)
                {
                    this.Device.SendChannelValueToSpots(i + 1, _channelPreviewValues[i]);
                    _channelPreviewValues[i] = -1;
                }
                else if (_channelPreviewValues[i] >= 0)
                {
                    this.Device.SendChannelValueToT5(_channelPreviewValues[i]);
                    _channelPreviewValues[i] = -1;                 

                }
    
            }
        }

        /// <summary>
        /// Write activity for status icons
        /// Enable/disable menu function while disconnect/connection connection
        /// </summary>
        private void timerState_Tick(object sender, EventArgs e)
        {
            // Stays false if the checks below throw, so the master-mode and temperature branches
            // are then skipped.
            bool lampConnected = false;

            try
            {
                // The USB indicator and the Lamp menu follow the link itself, whether or not a
                // lamp answers on it.
                if (Device.IsConnected)
                {
                    MenuLamp.IsEnabled = stateUsb.IsActive = true;
                }
                else
                {
                   MenuLamp.IsEnabled = stateUsb.IsActive = false;
                }

                // One chained assignment sets the load/save items, the lamp indicator and
                // lampConnected from the same reading.
                lampConnected = (LoadLamp.IsEnabled = SaveLamp.IsEnabled = 
                        stateLamp.IsActive = this.Device.Communication.IsConnectedDevice);
				
				// Time sync needs both a connected lamp and the COM interface.
				TimeSync.IsEnabled = lampConnected && CommSelector.Instance().State.IsCom;

            }
            catch (Exception ex)
            {
                 // Each failing tick shows its own message box, so a lasting fault can show one
                 // every 2 s.
                 MessageBox.Show(ex.Message);
            }
			
            //Put the data to UI
            if(Device.IsConnected && this.Device.Lamps.Count == 0 && _initByLamp > 0 && --_initByLamp == 0)
            {
                // The condition runs only while connected with no lamps loaded, and the decrement
                // takes _initByLamp from 1 to 0, so the initial read starts once.
                InitByLamp();
                
            }
			// Output-source selection is possible only when a lamp is reachable.
			ColorChangerUC.OutputSource.IsEnabled = LoadLamp.IsEnabled;
            // The time-preview controls need a reachable lamp and output position 2.
            ColorChangerUC.TimePreviewArea.IsEnabled = LoadLamp.IsEnabled && ColorChangerUC.OutputSource.Position == 2;

            
            // Master mode was on but the lamp is gone: its output source and play state are saved,
            // master mode is dropped, the output source is forced to 0 and playback is paused.
            if (Device.Communication.MasterMode && ! stateLamp.IsActive)
            {
                this._lastMasterModeState = true;
                this._lastOutputSource = ColorChangerUC.OutputSource.Position;
                this.Device.Communication.MasterMode = false;
                ColorChangerUC.OutputSource.Position = 0;
                this._lastTimerPlay = this._timerPlay;
                this._timerPlay = false;
            }

            else if (lampConnected && !Device.Communication.MasterMode && _lastMasterModeState)
            {
                // The lamp is back after a drop-out: master mode and the output source are
                // restored; _lastMasterModeState stays true.
                Device.Communication.MasterMode = true;
                ColorChangerUC.OutputSource.Position = this._lastOutputSource;

                // For live color (position 1), the T5 value and slider color are re-sent after a
                // 500 ms pause, so the lamp shows the preview again.
                if (_lastOutputSource == 1)
                {
                    System.Threading.Thread.Sleep(500);

                    if (ColorChangerUC.EnableT5Slider )
                    {
                        Device.SendChannelValueToT5((int)ColorChangerUC.SliderChannel5.Value);
                    }
                    
                    Device.SendColorValueToSpots(ColorChangerUC.CurrentSliderColor);
                }

                // The play state saved at the drop-out is restored.
                this._timerPlay = this._lastTimerPlay;
            }
           
            //Update Temperatures
            else if (lampConnected)
            {
                //Ignore updtemp when at least one lamp is on
                //because when the light is on the saved temperature values are higher
                if (_lampTurnOn)
                {
                    // A lamp switch-on was detected since the last tick, so this tick skips the
                    // temperature update and clears the flag; the next tick updates again.
                    _lampTurnOn = false;
                    return;
                }

                // Temperatures are read only when the lamp is connected and no master-mode
                // transition happened in this tick.
                Device.UpdateTemperatures();
            }
        }

        /// <summary>
        /// Send keep alive when tortarex in master mode
        /// </summary>
        private void timerKeepAlive_Tick(object sender, EventArgs e)
        {
            //Send keep alive only if this device is in master mode
            if (Device.Communication.MasterMode == false)
            {
                return;
            }

            // Keeps master mode alive; this timer runs only over SPI.
            Device.SendKeepAlive();

            System.Diagnostics.Trace.WriteLine("SEND KEEPALIVE");
        }

        /// <summary>
        /// Timer event for material view
        /// </summary>
        private void timerTimeMarker_Tick(object sender, EventArgs e)
        {           
           // Two modes: a simulated clock that steps the marker, or the PC clock when UseSystime
           // is checked.
           if (ColorChangerUC.UseSystime.IsChecked != true)
           {
                // Update time marker
                if (testDia.TimeMarkerTimestamp + _timerStepWidth < testDia.MaximumX && _timerPlay)
                {
                    // The marker wraps to 0 when the next step would reach MaximumX; for example,
                    // with MaximumX 1000 and step 50, 950 + 50 = 1000 is not below 1000, so it
                    // restarts at 0.
                    testDia.TimeMarkerTimestamp += _timerStepWidth;
                }
                // Play endless
                else if (_timerPlay)
                {
                    testDia.TimeMarkerTimestamp = 0;
                }

                //Get next lamp
                if (_timerCounter++ >= this.Device.Lamps.Count)
                {
                    // The comparison uses the value before the increment; with 2 lamps the counter
                    // runs 1, 2, 0, so index 2 sends nothing and each lamp gets a color every
                    // third tick (225 ms).
                    _timerCounter = 0;
                }


                // Indexes from 2 up are sent plainly; indexes 0 and 1 have their own branches
                // because they also track white-channel switch-ons.
                if (_timerCounter > 1 && _timerCounter < this.Device.Lamps.Count)
                {
                    ElmeVia color = Device.Lamps[_timerCounter].GetElmeViaByTimestamp(testDia.TimeMarkerTimestamp);

                    this.Device.SendColorToSpot(this.Device.Lamps[_timerCounter], color);
                }
                else if (_timerCounter == 0)
                {
                    // This branch indexes Lamps[0] without checking the count, so playback assumes
                    // at least one lamp is loaded.
                    ElmeVia color = this.Device.Lamps[0].GetElmeViaByTimestamp(testDia.TimeMarkerTimestamp);

                    // Only the rising edge of lamp 0's white channel sets _lampTurnOn; the falling
                    // edge just re-arms detection.
                    if (color.ChnWhite > 0 && !_lamp1TurnOn)
                    {
                        _lamp1TurnOn = true;
                        _lampTurnOn = true;

                    }
                    else if (color.ChnWhite == 0 && _lamp1TurnOn)
                    {
                        _lamp1TurnOn = false;
                    }

                    this.Device.SendColorToSpot(this.Device.Lamps[0], color);
                }
                else if (_timerCounter == 1 && this.Device.Lamps.Count > 1)
                {
                    // Lamp 1 is handled only when it exists; its white channel uses the same edge
                    // tracking as lamp 0.
                    ElmeVia color = Device.Lamps[1].GetElmeViaByTimestamp(testDia.TimeMarkerTimestamp);

                    if (color.ChnWhite > 0 && !_lamp2TurnOn)
                    {
                        _lamp2TurnOn = true;
                        _lampTurnOn = true;
                    }
                    else if (color.ChnWhite == 0 && _lamp2TurnOn)
                    {
                        _lamp2TurnOn = false;
                    }

                    this.Device.SendColorToSpot(this.Device.Lamps[1], color);
                }
           }
           else
           {
               DateTime date = DateTime.Now;

               // Seconds since midnight; for example, 13:05:20 gives 13*3600 + 5*60 + 20 = 47120.
               int curentTime = date.Hour * 60 * 60 + date.Minute * 60 + date.Second;

               // Sent only when the second changes, and then for all lamps at once.
               if (curentTime != testDia.TimeMarkerTimestamp)
               {
                   testDia.TimeMarkerTimestamp = curentTime;
                   this.Device.SendColorsToSpotByTimestamp(curentTime, null);
               }
           }
        }

        /// <summary>
        /// Pause click event for material view
        /// </summary>
        private void TimerMarkerPause_Click(object sender, RoutedEventArgs e)
        {
            // The timer keeps running, so colors for the frozen timestamp are still sent.
            _timerPlay = false;
        }
       
        /// <summary>
        /// Play click event for material view
        /// </summary>
        private void TimerMarkerPlay_Click(object sender, RoutedEventArgs e)
        {
            // Only the first Play starts the timer and resets the marker to 0; Play after Pause
            // just resumes from the current marker.
            if (!_timer.IsEnabled)
            {
                _timer.Start();
                testDia.TimeMarkerTimestamp = 0;
                // Keep-alives stop while playback runs and restart on Stop.
                _timerKeepAlive.Stop();
            }

            _timerPlay = true;
        }

        /// <summary>
        /// Log event for logging temperatures every minute
        /// </summary>
        private void timerLogger_Tick(object sender, EventArgs e)
        {
            //Log only when the lamp preview is checked
            if (ColorChangerUC.LampPreview.IsChecked == false)
            {
                return;
            }


            // Only LED lamps in preview mode are logged.
            foreach (Lamp lamp in this.Device.Lamps)
            {
                if (lamp.IsPreviewMode  && lamp.Type == Lamp.Types.LED)
                {
                    // With the system clock, the color at the current marker is logged with the
                    // lamp; otherwise only the lamp is passed.
                    if (ColorChangerUC.UseSystime.IsChecked == true)
                    { 
                        Logger.Log(lamp, lamp.GetElmeViaByTimestamp(testDia.TimeMarkerTimestamp));
                    }
                    else
                    {
                        Logger.Log(lamp);
                    }
                }
            }
        }

        /// <summary>
        /// Check box event for material view
        /// </summary>
        public void LampPreview_Click(object sender, RoutedEventArgs e)
        {
            // Master mode follows the checkbox; turning it on first switches every lamp off and
            // then starts keep-alives (SPI only).
            this.Device.Communication.MasterMode = ((CheckBox)sender).IsChecked == true;

            if (this.Device.Communication.MasterMode)
            {
                this.Device.TurnOffAll();
                StartKeepAliveTimer();
            }
            else
            {
                _timerKeepAlive.Stop();
            }
        }

        private void TimeMarkerSpeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Convert.ToInt32 rounds half to even, so 62.5 becomes 62 before the StepWidth setter
            // truncates.
            this.StepWidth = Convert.ToInt32(e.NewValue);
        }
 
        /// <summary>
        /// T5 Slider change event for preview color
        /// </summary>
        private void T5Slider_Change(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // T5 preview is ignored during playback.
            if (_timer.IsEnabled)
            {
                return;
            }

            // Only a change across zero counts as a switch on or off; for example, 0→30 or 30→0
            // sets _lampTurnOn, but 30→40 does not.
            if (e.NewValue == 0 && e.OldValue > 0 || e.NewValue > 0 && e.OldValue == 0)
            {
                _lampTurnOn = true;
            }

            // Buffered for the preview timer and also stored on the device as the current T5
            // preview intensity.
            this._channelPreviewValues[4] = (int)e.NewValue;

            this.Device.PreviewIntensityT5 = (int)e.NewValue;
        }

        private void InitByLamp()
        {
            // The initial read runs only while no lamps are loaded.
            if (Device.Lamps.Count > 0)
            {
                return;
            }

            // Same preparation as InitLampOperation, except that master mode is not recorded;
            // OutputSource_Change sets _lastMasterModeState itself before calling this.
            TimerMarkerStop_Click(null, null);
            this.Device.Communication.MasterMode = false;

            _timerKeepAlive.Stop();

            _waitDlg.Close();
            _waitDlg = new WaitScreen();
            _waitDlg.Type = WaitScreen.Types.Info;
            _waitDlg.Owner = this;

            //prepair backgroundworker
            _spiWorker.Dispose();
            _spiWorker = new BackgroundWorker();
            _spiWorker.WorkerReportsProgress = true;
            _spiWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
 
            _timerState.Stop();

            _waitDlg.Show();

            //disable form
            this.IsEnabled = false;

            // The worker loads with the init connectors for the active interface; afterwards it
            // synchronously updates the UI-bound settings on the dispatcher thread.
            _spiWorker.DoWork += delegate(object sdelegate, DoWorkEventArgs args)
            { 
                if (TelviTix.Device.Communication.CommSelector.Instance().State.IsCom)
                {
                    LoadFromDevice(sdelegate as BackgroundWorker, new ComInit());
                }
                else if (TelviTix.Device.Communication.CommSelector.Instance().State.IsSpi)
                {
                    LoadFromDevice(sdelegate as BackgroundWorker, new SpiInit());
                }

                this.Dispatcher.Invoke(new Action(() =>
                {
                    TimeSync.IsEnabled = TelviTix.Device.Communication.CommSelector.Instance().State.IsCom;

                    ColorChangerUC.EnableT5Slider = this.Device.Settings.HasT5Channel;
                    
                    // A changed language suffix from the device reloads the localized strings and
                    // redraws the slider labels.
                    if (Translate.CustomLanguageSuffix != this.Device.Settings.LanguageSuffix)
                    {
                        Translate.CustomLanguageSuffix = this.Device.Settings.LanguageSuffix;
                        SetLanguage();
                        ColorChangerUC.RedrawSliders();
                    }
                }));

            };
            _spiWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Output source combo box event
        /// </summary>
        private void OutputSource_Change(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            // Position 1 with no lamps: the lamp data is read first, and the flag makes
            // UpdateProgress turn master mode on afterwards.
            if (e.NewValue == 1 && this.Device.Lamps.Count == 0)
            {
                _lastMasterModeState = true;
                InitByLamp();
            }
            else if (e.NewValue == 2 && (this.Device.Lamps.Count == 0 || this.Device.Lamps.First<Lamp>().SupportingPoints.Count == 0))
            {   
                //Loading time preview data from device      
                InitLampOperation();

                // Position 2 without preview data (no lamps, or no supporting points on the first
                // lamp) triggers a full load with master mode restored afterwards.
                _lastMasterModeState = true;             

                LoadFromLamp();
            }
            else
            {
                // Otherwise, positions 1 and 2 mean master mode and 0 means none; the same value
                // is stored for later restore.
                _lastMasterModeState = this.Device.Communication.MasterMode = e.NewValue >= 1;
			
                if (this.Device.Communication.MasterMode)
                {			
                    StartKeepAliveTimer();
                }
                else
                {
                    _timerKeepAlive.Stop();
                }
            
                // Polling is restarted here in case a lamp operation had stopped it.
                _timerState.Start();
                this.Device.TurnOffAll();

                // Assignment inside the condition: the colors are enabled only for position 1, and
                // the color changer is reset then.
                if (ColorChangerUC.IsEnabledColors = e.NewValue == 1) 
                {
                    ColorChangerUC.Reset();
                }
			
                ColorChangerUC.TimePreviewArea.IsEnabled = e.NewValue == 2;
            }

            // Any state without the time-preview area stops playback.
            if (!ColorChangerUC.TimePreviewArea.IsEnabled)
            {
                this.TimerMarkerStop_Click(null, null);
            }

            // With colors enabled, the device preview is seeded from the current picker color and
            // the T5 slider.
            if (ColorChangerUC.IsEnabledColors)
            {
                this.Device.PreviewColorLED = ColorChangerUC.CurrentColor;
                this.Device.PreviewIntensityT5 = (int)ColorChangerUC.SliderChannel5.Value;
            }

            if (e.NewValue == 2)
            {
                // In time preview, -1 disables the T5 preview intensity.
                this.Device.PreviewIntensityT5 = -1;
            }
        }

        /// <summary>
        /// Slider event color change for style preview
        /// </summary>
        private void ColorSlider_Change(object sender, RoutedPropertyChangedEventArgs<double> e)
        {           
            //Ignore when time preview run's
            if (_timer.IsEnabled)
            {
                // During playback the live previews are cleared, so slider moves do not fight the
                // timed colors.
                Device.PreviewColorLED = null;
                Device.PreviewIntensityT5 = -1;
                return;
            }

            // The preview color is created on the first slider move from the color changer's
            // current color.
            if (this.Device.PreviewColorLED == null)
            {
                this.Device.PreviewColorLED = ColorChangerUC.CurrentColor;
            }
      
            // The constructor hooks this handler only to SliderChannel1-4, so chn is 1 to 4 and
            // indexes Channels and the slot buffer 0 to 3.
            string name =((Slider)sender).Name;
            
            int chn = 0;
            if (name == "SliderChannel1")
            {
                chn = 1;
            }
            else if (name == "SliderChannel2")
            {
                chn = 2;
            }
            else if (name == "SliderChannel3")
            {
                chn = 3;
            }
            else if (name == "SliderChannel4")
            {
                chn = 4;
            }

            this.Device.PreviewColorLED.Channels[chn - 1] = (int) e.NewValue;
            _channelPreviewValues[chn - 1] = (int) e.NewValue;
        }

        /// <summary>
        /// Opens the Settings Window
        /// </summary>
        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            TelviTix.Dialog.Settings dlg = new TelviTix.Dialog.Settings();
            dlg.Owner = this;

            // Everything below runs only when the dialog is confirmed, and it starts by persisting
            // the settings.
            if (dlg.ShowDialog() == true)
            {
                ApplicationSettings.Save();
                SetLanguage();

                // Line colors depend on the device version; InitDataSources uses the same rule.
                if (Device.Version == DeviceVersion.Sirius)
                {
                    testDia.LineBrushes = ApplicationSettings.Instance().DiagrammSettings.LineColorsSirius;
                }
                else
                {
                    testDia.LineBrushes = ApplicationSettings.Instance().DiagrammSettings.LineColorsHybrid;
                }

                // Custom colors 1-5 go to palette entries 5-9, and only if the palette has at
                // least 10 entries.
                if (this.Device.Colors.Count >= 10)
                {
                    this.Device.Colors[5].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor1;
                    this.Device.Colors[6].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor2;
                    this.Device.Colors[7].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor3;
                    this.Device.Colors[8].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor4;
                    this.Device.Colors[9].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor5;
                }




                // Grid size is recomputed with the same formulas as in the constructor.
                testDia.Grid.Visibility = (ApplicationSettings.Instance().DiagrammSettings.ShowGrid == true) ? Visibility.Visible : Visibility.Hidden;
                testDia.Grid.NumberOfElementsX = testDia.MaximumX / (ApplicationSettings.Instance().DiagrammSettings.SpacingTime * 60);
                testDia.Grid.NumberOfElementsY = (testDia.MaximumY / ApplicationSettings.Instance().DiagrammSettings.SpacingIntensity);

                testDia.Redraw();

                ColorChangerUC.SpotListBox.Items.Refresh();
                ColorChangerUC.RefreshColors();
            }

            dlg.Close();
           
            // Forces a full layout pass so that changed language strings and sizes show
            // immediately.
            this.InvalidateVisual();
            this.InvalidateMeasure();
            this.InvalidateArrange();
            this.UpdateLayout();
        }

        private void InitDataSources()
        {      
            // The version chooses between the two stored line palettes.
            if (Device.Version == DeviceVersion.Sirius)
            {
                testDia.LineBrushes = ApplicationSettings.Instance().DiagrammSettings.LineColorsSirius;
            }
            else
            {
                testDia.LineBrushes = ApplicationSettings.Instance().DiagrammSettings.LineColorsHybrid;
            }


            // The diagram needs its source set before InitFromSource builds from it.
            testDia.DataSource = this.Device.DataProviderForDiagram;
            testDia.InitFromSource();

            // The picker gets a copy of the color list, so later additions to Device.Colors do not
            // appear until this method runs again.
            ColorChangerUC.ColorPicker.Picker.ItemsSource = new ObservableCollection<ElmeVia>( _device.Colors);
            ColorChangerUC.SpotListBox.ItemsSource = _device.Lamps;
            ColorChangerUC.SpotListBox.Items.Refresh();
            // Enables the color changer that the constructor disabled.
            ColorChangerUC.IsEnabled = true;

            // The enabled areas follow the output source: position 1 for colors, position 2 for
            // time preview.
            ColorChangerUC.IsEnabledColors = (ColorChangerUC.OutputSource.Position == 1);
            ColorChangerUC.TimePreviewArea.IsEnabled = (ColorChangerUC.OutputSource.Position == 2);
            ColorChangerUC.EnableT5Slider = this.Device.Settings.HasT5Channel;

            ColorChangerUC.RedrawSliders();

            SetLanguage();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            //bad bad code
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                // A maximized main window leaves the wait dialog at normal size; minimize and
                // restore are mirrored.
                _waitDlg.WindowState = System.Windows.WindowState.Normal;
                return;
            }
            
            _waitDlg.WindowState = this.WindowState;
        }       

        private void Window_Closed(object sender, EventArgs e)
        {
			// Shutdown KeepAlive Timer
            _timerKeepAlive.Stop();

			// Shut down communication
            this.Device.Communication.Close();
            // The communication is closed before the selector stops listening, so no interface
            // change can replace it during shutdown.
            CommSelector.Instance().StopListen();
        }

        private void SpotListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected lamp is used; pure deselections are ignored.
            if (e.AddedItems.Count > 0)
            {
                Lamp lamp = (Lamp)e.AddedItems[0];
                this.testDia.SetSelectedLine(lamp);
            }
        }

        private void ColorChangerUC_LampChanged(object sender, RoutedPropertyChangedEventArgs<EventArgs> e)
        {
            InitDataSources();
        }

        private void OnCommChange(object sender, CommChangeEventArgs args)
        {
            if (args.IsCom)
            {
                // The communication object is swapped only when its type changes: the old one is
                // closed before the new one is set.
                if (this.Device.Communication.GetType() != typeof(CommCOM))
                {
                    this.Device.Communication.Close();
                    this.Device.SetCommunication(new CommCOM());

                    // The menu change goes through Dispatcher.Invoke, so it runs on the UI thread
                    // whatever thread raised the event.
                    Dispatcher.Invoke(new Action(() =>
                        {
                            this.FirmwareUpdate.IsEnabled = true;
                        }));
                }
            }
            else if (args.IsSpi)
            {
                if (this.Device.Communication.GetType() != typeof(CommSPI))
                {
                    this.Device.Communication.Close();
                    this.Device.SetCommunication(new CommSPI());

                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.FirmwareUpdate.IsEnabled = false;
                    }));
                }
            }
        }

        private void StartKeepAliveTimer()
        {
            // Over COM this does nothing, so keep-alives are sent only on the SPI link.
            if (CommSelector.Instance().State.IsSpi)
            {
                _timerKeepAlive.Start();
            }
        }
    }
}
