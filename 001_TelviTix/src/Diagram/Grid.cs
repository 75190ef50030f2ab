/*
 * Draws a dot grid onto a Canvas by rendering small ellipses into a bitmap and showing that bitmap
 * through one Image child of the canvas. DrawArea must be set first; a NumberOfElements setter
 * then runs Init, which creates and attaches the Image that DrawBitmap draws into. DrawBitmap
 * rebuilds the bitmap from the canvas's current size and remembers that size. UpdateLayout redraws
 * only when that size has changed, and changing Visibility redraws at once.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;

namespace TelviTix.Diagram
{

    /// <summary>
    /// Zeichnet ein einfaches Grid in ein Element
    /// </summary>
    public class Grid
    {
        /// <summary>
        /// Fill colour of every dot.
        /// </summary>
        protected Brush _brush = Brushes.Wheat;
        /// <summary>
        /// Starts hidden, so DrawBitmap produces an empty bitmap until Visibility is set to
        /// Visible.
        /// </summary>
        protected Visibility _visibility = Visibility.Hidden;
        protected Canvas _drawArea;
        protected Ellipse[,] _elements;
        protected int _numberOfElmentsX;
        protected int _numberOfElmentsY;
        /// <summary>
        /// Canvas size at the last DrawBitmap call, compared by UpdateLayout to decide whether a
        /// redraw is needed.
        /// </summary>
        protected double _lastWidth;
        protected double _lastHeight;
        protected RenderTargetBitmap _bmp;
        private Image _img;

        /// <summary>
        /// Element in dem gezeichnet wird
        /// </summary>
        public Canvas DrawArea
        {
            get { return _drawArea; }
            set { _drawArea = value; }
        }

        /// <summary>
        /// Anzahl der Punkte im Grid in X-Richtung
        /// </summary>
        public int NumberOfElementsX 
        { 
            get {return _numberOfElmentsX;}
            // Init needs DrawArea to be set already. Changing the count does not redraw; the new
            // value is used at the next DrawBitmap call.
            set {_numberOfElmentsX = value;Init();}
        }

        /// <summary>
        /// Anzahl der Punkte im Grid in Y-Richtung
        /// </summary>
        public int NumberOfElementsY 
        { 
            get {return _numberOfElmentsY;}
            set {_numberOfElmentsY = value;Init();}
        }

        /// <summary>
        /// Gibt an ob das Raster sichtbar ist
        /// </summary>
        public Visibility Visibility 
        {
            get { return _visibility; }
            set {
                // Setting the same value again does not redraw.
                if (_visibility != value)
                {
                    _visibility = value;
                    DrawBitmap();
                }
            }
        }

        /// <summary>
        /// Löscht das aktuelle Grid
        /// </summary>
        protected void Clear()
        {
            if (_elements == null)
            {
                return;
            }

            foreach (Ellipse elem in _elements)
            {
                _drawArea.Children.Remove(elem);
            }
        }

        /// <summary>
        /// Zeichnet ein Bild
        /// </summary>
        public void DrawBitmap()
        {
            // The size is recorded before the zero check, so UpdateLayout does not retry a canvas
            // smaller than one unit until its size changes.
            _lastHeight = _drawArea.ActualHeight;
            _lastWidth = _drawArea.ActualWidth;

            // Any exception raised while drawing is caught and discarded, so callers get no signal
            // that a redraw failed.
            try
            {
                // The int casts truncate, so any width or height below 1 counts as zero and
                // nothing is drawn.
                if ((int)_drawArea.ActualWidth == 0 || (int)_drawArea.ActualHeight == 0)
                {
                    return;
                }

                // At 96 dpi one bitmap pixel equals one device-independent unit of the canvas. A
                // new bitmap is created on every call, so while the grid is hidden the Image shows
                // an empty bitmap and earlier dots disappear.
                _bmp = new RenderTargetBitmap((int)_drawArea.ActualWidth, (int)_drawArea.ActualHeight, 96, 96, PixelFormats.Default);
                _img.Source = _bmp;
                _img.SnapsToDevicePixels = true;

                _img.SetValue(Panel.ZIndexProperty, 0);

                if (Visibility == Visibility.Visible)
                {
                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext dc = drawingVisual.RenderOpen();

                    for (int x = 0; x < NumberOfElementsX; x++)
                    {
                        for (int y = 0; y < NumberOfElementsY; y++)
                        {
                            // Columns are offset by one step and rows are not. For width 200,
                            // height 100 and 10 by 5 elements, dots sit at x = 20, 40 … 200 and y
                            // = 0, 20 … 80, so the last column lies on the right edge and the
                            // first row on the top edge.
                            double posX = (_drawArea.ActualWidth / NumberOfElementsX) * (x + 1);
                            double posY = (_drawArea.ActualHeight / NumberOfElementsY) * y;
                            // A radius of 0.8 gives dots about 1.6 units across, drawn without an
                            // outline.
                            dc.DrawEllipse(_brush, null, new Point(posX, posY), 0.8, 0.8);
                        }
                    }
                    dc.Close();
                    _bmp.Render(drawingVisual);
                }

                _img.InvalidateVisual();
                _img.UpdateLayout();
            }
            catch (System.Exception)
            {
            }
        }

        protected void Init()
        {
            if (_img == null)
            {
                // Created only on the first call; later calls keep the existing Image in place.
                _img = new Image();
                _drawArea.Children.Add(_img);
            }
        }

        public void UpdateLayout()
        {
            // Exact comparison with the size stored by DrawBitmap. Calling this after each layout
            // pass keeps the grid matched to the canvas.
            if (_lastHeight != _drawArea.ActualHeight || _lastWidth != _drawArea.ActualWidth)
            {
                DrawBitmap();
            }
        }
    }
}
