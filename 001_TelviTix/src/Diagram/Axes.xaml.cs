/*
 * Draws a WPF axis on the DrawArea canvas: a border line plus evenly spaced tick lines and
 * optional numeric labels. InitTicks rebuilds the Line and Label objects and adds them to the
 * canvas, and Redraw then positions them from the canvas's current size. Loaded, and any change to
 * Maximum or Tick, runs InitTicks followed by Redraw, while SizeChanged only repositions the
 * existing objects. Orientation, DescriptionFormat, DescriptionFactor and IsDescription only take
 * effect at the next rebuild or redraw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Serialization;

namespace TelviTix.Diagram
{
    /// <summary>
    /// Interaktionslogik für Axes.xaml
    /// </summary>
    public partial class Axes : UserControl
    {
        public int Maximum
        {
            get
            {
                return _max;
            }
            set
            {
                // The rebuild is skipped when the value is unchanged, so that case keeps the
                // existing Line and Label objects.
                if (_max != value)
                {
                    _max = value;

                    InitTicks();
                    Redraw();                    
                }
            }
        }

        public string  DescriptionFormat
        {
            get
            {
                return _descFormat;
            }
            set
            {
                // The result is used as a composite format string for string.Format in InitTicks,
                // for example "{0:D2}" turns 7 into "07".
                _descFormat = value.Replace("'", ""); 
                // Anführungszeichen rausfiltern, dass aus der Vorlage ("#'.##0'),
                // diese stimmt mit Excel über, die hier aber nicht wirkt
            }
        }

        public double DescriptionFactor
        {
            get
            {
                return _descFaktor;
            }
            set
            {
                _descFaktor = value;
            }
        }

        public bool IsDescription
        {
            get
            {
                return _showDescription;
            }
            set
            {
                _showDescription = value;
            }
        }

        //Darzustellende Hilfslineobjekte
        private Brush _tickBrush = Brushes.White;
        private Line[] _ticks;
        private int _tick = 1;
        private int _max = 100;
        private Line _border = new Line();
        private Label[] _desc;
        private bool _showDescription = false;
        private int _fontSize = 10;
        private string _descFormat = "{0:D2}";
        private double _descFaktor = 1.0f;

        public Orientation Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                // Nothing is redrawn here, so the new direction shows only on the next Redraw.
                _orientation = value;
            }
        }

        //Abständie zwischen zwei Hilfsstrichen
        public int Tick
        {
            get
            {
                return _tick;
            }
            set
            {
                // Tick is the divisor in _max / _tick, so it must not be zero.
                if (_tick != value)
                {
                    _tick = value;

                    InitTicks();
                    Redraw();
                }
            }
        }

        private const int TickWidth = 10;
        private const double TickThickness = 0.2;
        private Orientation _orientation;

        public Axes()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Positioniert Rahmen, Hilfslinien und Beschriftungen
        /// </summary>
        protected void Redraw()
        {
            // The integer division truncates, for example Maximum 100 and Tick 30 give 3 ticks,
            // not 3.33. This must give the same count as InitTicks, because the loop below indexes
            // _ticks and _desc up to count.
            double count = _max / _tick;
            double pitch = 0;
            
            if (Orientation == Orientation.Vertical)
            {
                // For example, a height of 200 with 10 ticks gives a pitch of 20, so ticks sit at
                // y = 200, 180, …, 20, and none is placed at the top edge.
                pitch = DrawArea.ActualHeight / count;

                // The vertical border runs down the right edge, and the ticks extend TickWidth
                // leftwards from it.
                _border.X2 = _border.X1 = DrawArea.ActualWidth;
                _border.Y1 = 0;
                _border.Y2 = DrawArea.ActualHeight;
            }
            else
            {
                pitch = DrawArea.ActualWidth / count;   

                // The horizontal border runs along the top edge, and the ticks hang TickWidth
                // downwards from it.
                _border.Y1 = _border.Y2 = 0;
                _border.X1 = 0;
                _border.X2 = DrawArea.ActualWidth;
            }

            for (int i = 0; i < count; i++)
            {
                if (Orientation == Orientation.Vertical)
                {
                    _ticks[i].X1 = DrawArea.ActualWidth;
                    _ticks[i].X2 = DrawArea.ActualWidth - TickWidth;

                    _ticks[i].Y2 = _ticks[i].Y1 = DrawArea.ActualHeight - i * pitch;

                    if (_desc != null)
                    {
                        _desc[i].SetValue(Canvas.LeftProperty, 0.0);
                        // The label is lifted 15 above its tick line, so it sits roughly beside
                        // the tick.
                        _desc[i].SetValue(Canvas.TopProperty, _ticks[i].Y2 - 15);
                    }
                }
                else
                {
                    // Tick
                    _ticks[i].X1 = i * pitch;
                    _ticks[i].Y1 = 0;
                    _ticks[i].X2 = i * pitch;
                    _ticks[i].Y2 = TickWidth;// 10pt -> oben

                    // Label
                    if (_desc != null)
                    {
                        _desc[i].SetValue(Canvas.LeftProperty, _ticks[i].X1 + 2);
                        _desc[i].SetValue(Canvas.TopProperty, 5.0);
                    }
                }
            }    
        }

        /// <summary>
        /// Initialisierung der Hilfslinien-Arrays
        /// </summary>
        protected void InitTicks()
        {
            // The canvas is emptied first, because _border is reused and is added to the canvas
            // again at the end, and a WPF element cannot sit in a panel's children twice.
            DrawArea.Children.Clear();

            int count = _max / _tick;

            _ticks = new Line[count];

            // _desc is only created when IsDescription is true at init time, and dropped when it
            // is false; setting IsDescription later has no effect until the next InitTicks.
            if (_showDescription)
            {
                _desc = new Label[count];
            }
            else
            {
                _desc = null;
            }

            for (int i = 0; i < count; i++)
            {
                _ticks[i] = new Line();

                DrawArea.Children.Add(_ticks[i]);

                _ticks[i].Stroke = _tickBrush;
                _ticks[i].StrokeThickness = TickThickness;
                _ticks[i].SnapsToDevicePixels = true;

                if (_desc != null)
                {
                    _desc[i] = new Label();
                    // The label value is the index scaled by DescriptionFactor and truncated, for
                    // example i = 3 with factor 2.5 gives 7.
                    _desc[i].Content = string.Format(DescriptionFormat, (int)(i*DescriptionFactor));
                    _desc[i].Foreground = Brushes.White;
                    _desc[i].FontSize = _fontSize;


                    DrawArea.Children.Add(_desc[i]);	
                }	
            }

            _border.Stroke = _tickBrush;
            _border.StrokeThickness = TickThickness;
            _border.SnapsToDevicePixels = true;

            // The border is added last, so it is drawn above the ticks and labels.
            DrawArea.Children.Add(_border);
        }

        /// <summary>
        /// Bestimmt Hilfslinienabstand und -anzahl
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitTicks();
            Redraw();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Until InitTicks has created _ticks, Redraw would index a null array, so resizes that
            // come before that are ignored.
            if (_ticks != null)
            {
                Redraw();
            }
        }
    }
}
