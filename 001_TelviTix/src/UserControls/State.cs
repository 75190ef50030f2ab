/*
 * A status indicator whose dot, statePoint, is filled with one of two brushes and whose caption is
 * a label. IsActive is worked out from which brush object currently fills the dot. The control
 * starts in the active state.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace TelviTix.UserControls
{
    /// <summary>
    /// Interaction logic for State.xaml
    /// </summary>
    public partial class State : UserControl
    {
        protected Brush BrushActive
        {
            get { return _brushActive; }
            set { _brushActive = value; }
        }

        protected Brush BrushInActive
        {
            get { return _brushInActive; }
            set { _brushInActive = value; }
        }

        protected Brush _brushInActive = Brushes.LightGray;
        protected Brush _brushActive = new SolidColorBrush(Color.FromRgb(0, 181, 250));

        public bool IsActive
        {
            // This is a reference comparison: if BrushActive or BrushInActive is replaced after
            // construction, the current fill may match neither, so IsActive reads false and the
            // setter changes nothing.
            get { return statePoint.Fill == _brushActive; }
            set
            {
                if (!value && statePoint.Fill == _brushActive)
                {
                    statePoint.Fill = _brushInActive;
                }
                else if (value && statePoint.Fill == _brushInActive)
                {
                    statePoint.Fill = _brushActive;
                }
            }
        }

        public State()
        {
            this.InitializeComponent();
            // Without this line the dot would have no fill and IsActive could never be set in
            // either direction.
            statePoint.Fill = _brushActive;
        }

        public string Text
        {
            // Throws if the label has no content.
            get { return captionLabel.Content.ToString(); }
            set { captionLabel.Content = value; }
        }
    }
}
