/*
 * Edits one node's values in a modal window. The caller sets X in seconds, Y, MinX and MaxX before
 * showing it, and the text boxes are filled on load. Each box's LostFocus handler either stores
 * valid input into X or Y or rewrites the box from the kept value. The caller reads X and Y after
 * the OK button sets DialogResult to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Markup;
using System.Windows.Controls.Primitives;

namespace TelviTix.Dialog
{
    /// <summary>
    /// Interaktionslogik für NodeValues.xaml
    /// </summary>
    public partial class NodeValues : Window
    {
        /// <summary>
        /// Inclusive bounds in seconds for X; if both are left at 0, only 00:00 is accepted.
        /// </summary>
        public int MaxX = 0;
        public int MinX = 0;
        

        public double Y = 0;
        public int X = 0;
        

        public NodeValues()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            SetIntensity(Y);
            SetTime(X);
        }

        private void SetTime(int value)
        {
            // Seconds are not displayed: X=5430 shows "01:30", and becomes 5400 only when the
            // text is edited.
            TimeSpan ts = TimeSpan.FromSeconds(X);
            textBox2.Text = ts.ToString(@"hh\:mm");
        }
        private void SetIntensity(double value)
        {
            textBox1.Text = Y.ToString();
        }

        private void textBox1_LostFocus(object sender, RoutedEventArgs e)
        {
            double temp;
            // Accepts only 0 to 100 inclusive; text such as "150" or "abc" is replaced by the
            // current Y.
            if (double.TryParse(textBox1.Text, out temp) && temp <= 100 && temp >= 0)
                Y = temp;
            else
                SetIntensity(Y);
        }

        private void textBox2_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text left as shown keeps X, seconds included.
            if (textBox2.Text == TimeSpan.FromSeconds(X).ToString(@"hh\:mm"))
                return;
            try
            {
                // TimeSpan.Parse reads "01:30" as 5400 seconds; malformed text throws and is
                // caught below.
                TimeSpan temp = TimeSpan.Parse(textBox2.Text);
                if (temp.TotalSeconds <= MaxX && temp.TotalSeconds >= MinX)
                    X = (int)temp.TotalSeconds;
                else
                    SetTime(X);
            }
            catch
            {
                SetTime(X);
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

    }
}
