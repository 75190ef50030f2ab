/*
 * Shows a waiting window with an indeterminate progress bar, which starts when the window loads.
 * The Type property picks one icon to mark the running action: load, save, firmware or info.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using System.Windows.Markup;
using System.Windows.Controls.Primitives;

namespace TelviTix.Dialog
{
    /// <summary>
    /// Interaktionslogik für WaitScreen.xaml
    /// </summary>
    public partial class WaitScreen : Window
    {
        /// <summary>
        /// Backing field for Type; assigning it directly skips the icon update, so set the property
        /// instead.
        /// </summary>
        protected Types _type;

        public Types Type
        {
            get { return _type; }
            set
            {
                _type = value;
                // All four icons are hidden first so that only the chosen one shows; Unknown, or
                // any value not listed, leaves every icon hidden.
                actionIconFirmware.Visibility = actionIconInfo.Visibility = actionIconLoad.Visibility = actionIconSave.Visibility = Visibility.Hidden;
                switch (value)
                {
                    case Types.Firmware:
                        actionIconFirmware.Visibility = Visibility.Visible;
                        break;
                    case Types.Info:
                        actionIconInfo.Visibility = Visibility.Visible;
                        break;
                    case Types.Load:
                        actionIconLoad.Visibility = Visibility.Visible;
                        break;
                    case Types.Save:
                        actionIconSave.Visibility = Visibility.Visible;
                        break;

                }
            }
        }


        public WaitScreen()
        {
            InitializeComponent();
        }

        public enum Types
        {
            Unknown,
            Load,
            Save,
            Firmware,
            Info
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The bar only shows activity, not a measured amount of progress.
            progress.IsIndeterminate = true;
        }

    }
}
