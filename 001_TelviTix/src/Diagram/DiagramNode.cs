using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelviTix.Diagram
{
    /// <summary>
    /// The dot that the diagram draws for one node, filled with the node's colour.
    /// </summary>
    public class DiagramNode : Border
    {
        public const double Size = 9;

        protected INode _dataSource;

        public DiagramNode(INode dataSource)
        {
            _dataSource = dataSource;
            Width = Height = Size;
            CornerRadius = new CornerRadius(Size / 2);
            BorderThickness = new Thickness(1);
            BorderBrush = Brushes.Gray;
            Refresh();
        }

        /// <summary>
        /// The node this element shows.
        /// </summary>
        public INode DataSource
        {
            get { return _dataSource; }
        }

        /// <summary>
        /// Draws the element again from its node's colour and tooltip.
        /// </summary>
        public void Refresh()
        {
            Background = _dataSource.Color;
            ToolTip = _dataSource.TooltipText;
        }
    }
}
