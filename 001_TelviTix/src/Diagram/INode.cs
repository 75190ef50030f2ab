/*
 * Observable diagram point with integer X, double Y, a brush and read-only tooltip text.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace TelviTix.Diagram
{
    public interface INode : INotifyPropertyChanged
    {
        int X { get; set; }
        double Y { get; set; }
        Brush Color { get; set; }
        string TooltipText { get; }
    }
}
