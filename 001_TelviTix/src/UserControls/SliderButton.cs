/*
 * A three-position slider control that highlights one of the labels pos1 to pos3 and raises the
 * bubbling StateChanged event with the old and new integer positions. Changes from the keyboard or
 * from code arrive through slider_ValueChanged. While the left mouse button is held, changes are
 * ignored and then committed in slider_MouseUp. Setting Position moves the slider and the
 * highlight without raising StateChanged.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;

namespace TelviTix.UserControls
{
    /// <summary>
    /// Interaction logic for SliderButton.xaml
    /// </summary>
    public partial class SliderButton : UserControl
    {
        public static readonly RoutedEvent StateChangedEvent = EventManager.RegisterRoutedEvent("StateChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(SliderButton));

        public event RoutedPropertyChangedEventHandler<int> StateChanged
        {
            add { AddHandler(StateChangedEvent, value); }
            remove { RemoveHandler(StateChangedEvent, value); }
        }

        protected virtual void OnStateChanged(int oldValue, int newValue)
        {
            var args = new RoutedPropertyChangedEventArgs<int>(oldValue, newValue);
            args.RoutedEvent = SliderButton.StateChangedEvent;
            RaiseEvent(args);
        }

        /// <summary>
        /// The last committed position, compared with the slider value to tell whether anything
        /// changed.
        /// </summary>
        double _currentValue = 0d;

        Brush _brushInactive = Brushes.White;
        Brush _brushActive = new SolidColorBrush(Color.FromRgb(0, 181, 250));

        public SliderButton()
        {
            this.InitializeComponent();
            _currentValue = slider.Value;
            _UpdateLayout();
        }

        public int Position
        {
            get
            {
                return (int)_currentValue;
            }
            set
            {
                // _currentValue is set before slider.Value, so the ValueChanged callback that
                // follows finds the values equal and returns, and no StateChanged is raised.
                if (_currentValue != value)
                {
                    _currentValue = value;
                    slider.Value = value;
                    _UpdateLayout();
                }
            }
        }

        void _UpdateLayout()
        {
            // Values outside 0 to 2 leave all three labels inactive.
            pos1.Foreground = pos2.Foreground = pos3.Foreground = _brushInactive;
            switch ((int)_currentValue)
            {
                case (0):
                    pos1.Foreground = _brushActive;
                    break;
                case (1):
                    pos2.Foreground = _brushActive;
                    break;
                case (2):
                    pos3.Foreground = _brushActive;
                    break;
            }
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // During a drag the change is skipped; slider_MouseUp compares against _currentValue
            // later and raises the single event.
            if (_currentValue == e.NewValue|| Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            // The double is truncated, for example 1.7 becomes position 1.
            Position = (int)e.NewValue;
            this.OnStateChanged(
                (int)e.OldValue,
                (int)e.NewValue
            );
        }

        private void slider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The old value is captured first, because the Position setter overwrites
            // _currentValue.
            int oldValue = (int)_currentValue;
            if (_currentValue == slider.Value)
                return;

            Position = (int)slider.Value;
            this.OnStateChanged(
                oldValue,
                (int)(slider.Value)
            );
        }
    }

}
