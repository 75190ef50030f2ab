// Stand-in for the PropertyGrid of the Extended WPF Toolkit (WPFToolkit.Extended), which no
// package registry here serves. It lists the browsable public properties of one object.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// Shows one PropertyItem per public property of SelectedObject that is not marked
    /// [Browsable(false)].
    /// </summary>
    public class PropertyGrid : ItemsControl
    {
        protected object _selectedObject;

        public PropertyGrid()
        {
            // The rows scroll when they outgrow the grid.
            var scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer));
            scrollViewer.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            Template = new ControlTemplate(typeof(PropertyGrid)) { VisualTree = scrollViewer };
        }

        /// <summary>
        /// The object whose properties are edited; setting it rebuilds the items.
        /// </summary>
        public object SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                _selectedObject = value;
                Items.Clear();

                if (value == null)
                {
                    return;
                }

                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(value))
                {
                    if (property.IsBrowsable)
                    {
                        Items.Add(new PropertyItem(value, property));
                    }
                }
            }
        }
    }
}
