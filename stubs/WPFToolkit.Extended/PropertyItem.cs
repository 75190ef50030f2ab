// Stand-in for the PropertyItem of the Extended WPF Toolkit (WPFToolkit.Extended): a caption
// beside a text box bound to the property.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// One row of the PropertyGrid. The editor is bound two-way, so WPF's type converters turn the
    /// text into the property's type; a getter or setter that throws only marks the row invalid.
    /// </summary>
    public class PropertyItem : DockPanel
    {
        protected TextBlock _caption = new TextBlock();

        public PropertyItem(object instance, PropertyDescriptor property)
        {
            _caption.Width = 150;
            _caption.ToolTip = property.Description;
            DisplayName = property.Name;

            var editor = new TextBox();
            editor.IsReadOnly = property.IsReadOnly;
            editor.SetBinding(TextBox.TextProperty, new Binding(property.Name)
            {
                Source = instance,
                Mode = property.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                ValidatesOnExceptions = true
            });

            Children.Add(_caption);
            Children.Add(editor);
            Margin = new Thickness(0, 1, 0, 1);
        }

        /// <summary>
        /// The caption; the property name until it is changed.
        /// </summary>
        public string DisplayName
        {
            get { return _caption.Text; }
            set { _caption.Text = value; }
        }
    }
}
