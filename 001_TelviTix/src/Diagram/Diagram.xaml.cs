using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TelviTix.Diagram
{
    /// <summary>
    /// Interaction logic for Diagram.xaml.
    ///
    /// Draws each line of DataSource through its nodes over the day (X in seconds) and the
    /// intensity (Y in percent), with a dot grid, two axes and a time marker.
    /// </summary>
    public partial class Diagram : UserControl
    {
        /// <summary>
        /// Raised when a node is clicked; SelectedNode is the clicked node's element.
        /// </summary>
        public static readonly RoutedEvent SelectNodeEvent = EventManager.RegisterRoutedEvent("SelectNode", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Diagram));

        /// <summary>
        /// Raised when the empty area is clicked; SelectedNode is null then.
        /// </summary>
        public static readonly RoutedEvent DeselectNodeEvent = EventManager.RegisterRoutedEvent("DeselectNode", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Diagram));

        protected Grid _grid = new Grid();
        protected List<ILine> _dataSource = new List<ILine>();
        protected Brush[] _lineBrushes = new Brush[0];
        protected ILine _selectedLine;
        protected DiagramNode _selectedNode;
        protected int _timeMarkerTimestamp = -1;
        protected Line _timeMarker = new Line();

        public Diagram()
        {
            InitializeComponent();
            _grid.DrawArea = DrawArea;
            _timeMarker.Stroke = Brushes.Red;
            _timeMarker.StrokeThickness = 1;
        }

        #region properties

        /// <summary>
        /// The dot grid behind the lines.
        /// </summary>
        public Grid Grid
        {
            get { return _grid; }
        }

        /// <summary>
        /// Seconds of a day, the width of the diagram.
        /// </summary>
        public int MaximumX
        {
            get { return 86400; }
        }

        /// <summary>
        /// Intensity in percent, the height of the diagram.
        /// </summary>
        public int MaximumY
        {
            get { return 100; }
        }

        public List<ILine> DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        /// <summary>
        /// Line i gets brush i in InitFromSource.
        /// </summary>
        public Brush[] LineBrushes
        {
            get { return _lineBrushes; }
            set { _lineBrushes = value; }
        }

        /// <summary>
        /// The element of the node clicked last, or null.
        /// </summary>
        public DiagramNode SelectedNode
        {
            get { return _selectedNode; }
        }

        /// <summary>
        /// Second of the day where the time marker stands; -1 hides it.
        /// </summary>
        public int TimeMarkerTimestamp
        {
            get { return _timeMarkerTimestamp; }
            set
            {
                _timeMarkerTimestamp = value;
                PlaceTimeMarker();
            }
        }

        #endregion

        #region events

        public event RoutedEventHandler SelectNode
        {
            add { AddHandler(SelectNodeEvent, value); }
            remove { RemoveHandler(SelectNodeEvent, value); }
        }

        public event RoutedEventHandler DeselectNode
        {
            add { AddHandler(DeselectNodeEvent, value); }
            remove { RemoveHandler(DeselectNodeEvent, value); }
        }

        #endregion

        /// <summary>
        /// Gives the lines their brushes, follows their changes and draws them.
        /// </summary>
        public void InitFromSource()
        {
            for (int i = 0; i < _dataSource.Count; i++)
            {
                ILine line = _dataSource[i];
                line.PropertyChanged -= Source_PropertyChanged;

                if (i < _lineBrushes.Length)
                {
                    line.LineColor = _lineBrushes[i];
                }

                line.PropertyChanged += Source_PropertyChanged;

                foreach (INode node in line.Nodes)
                {
                    node.PropertyChanged -= Source_PropertyChanged;
                    node.PropertyChanged += Source_PropertyChanged;
                }
            }

            Redraw();
        }

        /// <summary>
        /// Draws the lines highlighting this one.
        /// </summary>
        public void SetSelectedLine(ILine line)
        {
            _selectedLine = line;
            Redraw();
        }

        /// <summary>
        /// Draws every visible line as a polyline through its nodes and each node as a dot; the
        /// selected node keeps its selection.
        /// </summary>
        public void Redraw()
        {
            INode selected = _selectedNode == null ? null : _selectedNode.DataSource;
            _selectedNode = null;
            LineArea.Children.Clear();

            foreach (ILine line in _dataSource)
            {
                if (!line.IsVisible)
                {
                    continue;
                }

                var polyline = new Polyline();
                polyline.Stroke = line.LineColor;
                polyline.StrokeThickness = line == _selectedLine ? 3 : 1;
                LineArea.Children.Add(polyline);

                ILine owner = line;
                foreach (INode node in line.Nodes)
                {
                    Point point = ToPoint(node);
                    polyline.Points.Add(point);

                    var element = new DiagramNode(node);
                    Canvas.SetLeft(element, point.X - DiagramNode.Size / 2);
                    Canvas.SetTop(element, point.Y - DiagramNode.Size / 2);
                    element.MouseLeftButtonDown += (sender, e) => Node_MouseLeftButtonDown((DiagramNode)sender, owner, e);
                    LineArea.Children.Add(element);

                    if (node == selected)
                    {
                        Select(element);
                    }
                }
            }

            LineArea.Children.Add(_timeMarker);
            PlaceTimeMarker();
        }

        protected Point ToPoint(INode node)
        {
            return new Point(LineArea.ActualWidth * node.X / MaximumX,
                             LineArea.ActualHeight - LineArea.ActualHeight * node.Y / MaximumY);
        }

        protected void PlaceTimeMarker()
        {
            _timeMarker.Visibility = _timeMarkerTimestamp < 0 ? Visibility.Hidden : Visibility.Visible;
            _timeMarker.X1 = _timeMarker.X2 = LineArea.ActualWidth * _timeMarkerTimestamp / MaximumX;
            _timeMarker.Y1 = 0;
            _timeMarker.Y2 = LineArea.ActualHeight;
        }

        protected void Select(DiagramNode element)
        {
            if (_selectedNode != null)
            {
                _selectedNode.BorderBrush = Brushes.Gray;
            }

            _selectedNode = element;

            if (element != null)
            {
                element.BorderBrush = Brushes.White;
            }
        }

        /// <summary>
        /// A click selects the node; a double click opens the node editor, which keeps the time
        /// between the neighbouring nodes.
        /// </summary>
        private void Node_MouseLeftButtonDown(DiagramNode element, ILine line, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Select(element);
            RaiseEvent(new RoutedEventArgs(SelectNodeEvent, this));

            if (e.ClickCount < 2)
            {
                return;
            }

            INode node = element.DataSource;
            List<INode> nodes = line.Nodes;
            int index = nodes.IndexOf(node);

            var dlg = new TelviTix.Dialog.NodeValues();
            dlg.Owner = Window.GetWindow(this);
            dlg.X = node.X;
            dlg.Y = node.Y;
            dlg.MinX = index > 0 ? nodes[index - 1].X : 0;
            dlg.MaxX = index < nodes.Count - 1 ? nodes[index + 1].X : MaximumX;

            // The node's PropertyChanged redraws the diagram.
            if (dlg.ShowDialog() == true)
            {
                node.X = dlg.X;
                node.Y = dlg.Y;
            }
        }

        private void LineArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Select(null);
            RaiseEvent(new RoutedEventArgs(DeselectNodeEvent, this));
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Redraw();
        }

        private void DrawArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _grid.UpdateLayout();
            Redraw();
        }
    }
}
