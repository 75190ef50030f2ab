/*
 * Observable diagram line: an ordered list of INode points, a visibility flag and a WPF brush.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace TelviTix.Diagram
{
    public interface ILine : INotifyPropertyChanged
    {
        List<INode> Nodes { get; set; }
        bool IsVisible { get; set; }
        Brush LineColor { get; set; }
    }
}
