/*
 * Lets the user edit application settings in a property panel. A combo box switches the panel
 * between the DiagrammSettings and OtherSettings objects of the ApplicationSettings instance. OK
 * and Cancel only set DialogResult and close the window.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using TelviTix.Settings;

namespace TelviTix.Dialog
{
    /// <summary>
    /// Interaktionslogik für Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {

        

        public Settings()
        {
            InitializeComponent();    
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the diagram settings first, to match index 0, which is selected on the next
            // line.
            this.PropertyPanel.SelectedObject = ApplicationSettings.Instance().DiagrammSettings;
            this.SelectSettings.SelectedIndex = 0;
            Utility.GetVisualTreeInfo(this);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing here restores values that were edited in the panel before cancelling.
            DialogResult = false;
            Close();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 and 1 map to the two settings groups; any other index keeps the current
            // object.
            switch(SelectSettings.SelectedIndex)
            {
                case 0:
                    PropertyPanel.SelectedObject = ApplicationSettings.Instance().DiagrammSettings;
                    break;
                case 1:
                    PropertyPanel.SelectedObject = ApplicationSettings.Instance().OtherSettings;
                    break;
            }
            Utility.GetVisualTreeInfo(PropertyPanel);
        }


    }
}
