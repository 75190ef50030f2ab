/*
 * Shows the Info window; the constructor only loads the layout and controls defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Markup;
using System.Windows.Controls.Primitives;

namespace TelviTix.Dialog
{
    /// <summary>
    /// Interaktionslogik für Info.xaml
    /// </summary>
    public partial class Info : Window
    {
        public Info()
        {
            InitializeComponent();
        }
    }
}
