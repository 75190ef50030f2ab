/*
 * Shows ElmeVia values in the list named Picker, which is bound to the control's own observable
 * collection, and exposes the chosen value through the SelectedColor dependency property. When
 * SelectedColor gets a new non-null value that the list does not hold, the value is added to that
 * collection, and then the bubbling ColorChanged routed event is raised with the old and new
 * values. Item width is recomputed from the control's actual width and item count after size,
 * binding and enabled-state changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using TelviTix.Device;

namespace TelviTix.ColorPicker
{
    /// <summary>
    /// Interaction logic for ListColorPicker.xaml
    /// </summary>
    public partial class ListColorPicker : UserControl
    {
        /// <summary>
        /// Registers OnSelectedColorChanged as the change callback, so the list update and
        /// ColorChanged follow every effective change of SelectedColor, whether it comes from code
        /// or from a binding.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(ElmeVia), typeof(ListColorPicker), new FrameworkPropertyMetadata(OnSelectedColorChanged));
        /// <summary>
        /// The bubble strategy lets ancestors of the control handle ColorChanged as well.
        /// </summary>
        public static readonly RoutedEvent ColorChangedEvent = EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<ElmeVia>), typeof(ListColorPicker));

        protected ObservableCollection<ElmeVia> _colors;

        /// <summary>
        /// The constructor binds Picker.ItemsSource to the collection stored here; assigning this
        /// property replaces only the field, and the list keeps showing the collection it was bound
        /// to.
        /// </summary>
        public ObservableCollection<ElmeVia> ElmeVias
        {
            get { return _colors; }
            set { _colors = value; }
        }

        /// <summary>
        /// The value 18 is replaced in the constructor: before layout ActualWidth is 0, so
        /// UpdateItemWidth gives 0 / 1 - 8 = -8 until a SizeChanged recomputes it.
        /// </summary>
        protected int _itemWidth = 18;

        public int ItemWidth {
            get { return _itemWidth;}
        }

        /// <summary>
        /// Hides the inherited IsEnabled and forwards both get and set to it, so both paths act on
        /// the same underlying property.
        /// </summary>
        public bool IsEnabled
        {   
            get { return base.IsEnabled; }
            set
            {
                base.IsEnabled = value;
                
            }
        }

        const int WidthOffset = -8;

        public ElmeVia SelectedColor
        {
            get { return (ElmeVia)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        static void OnSelectedColorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var cp = obj as ListColorPicker;
            var newColor = (ElmeVia)args.NewValue;
            var oldColor = (ElmeVia)args.OldValue;
            // A null value never changes the list or raises ColorChanged.
            if (newColor == oldColor || newColor == null) return;
            if (cp.Picker.SelectedValue == null || (ElmeVia)cp.Picker.SelectedValue != newColor)
            {
                // The list shows ItemsSource, so the colour goes into that collection.
                if (!cp.Picker.Items.Contains(newColor)) ((ObservableCollection<ElmeVia>)cp.Picker.ItemsSource).Add(newColor);
            }

            // Raised even when the list already selects the new colour, so handlers see every
            // change of SelectedColor.
            cp.OnColorChanged(oldColor, newColor);
        }

        public event RoutedPropertyChangedEventHandler<ElmeVia> ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        protected virtual void OnColorChanged(ElmeVia oldValue, ElmeVia newValue)
        {
            var args = new RoutedPropertyChangedEventArgs<ElmeVia>(oldValue, newValue);
            args.RoutedEvent = ListColorPicker.ColorChangedEvent;
            RaiseEvent(args);
        }


        public ListColorPicker()
        {
            // InitializeComponent creates Picker, so it must run before Picker is used on the
            // following lines.
            this.InitializeComponent();
            _colors = new ObservableCollection<ElmeVia>();
            Picker.ItemsSource = _colors;
            UpdateItemWidth();
        }

        protected void UpdateItemWidth()
        {
            // Each item gets an equal share of the control width, less 8. For example, 200 wide
            // with 4 items gives 50 - 8 = 42; an empty list counts as one item.
            double width = this.ActualWidth / Math.Max(1, Picker.Items.Count);
            // The cast truncates before the offset is applied: 50.9 becomes 50, which gives 42.
            _itemWidth = (int)width + WidthOffset;
            // ItemWidth raises no change notification; refreshing the items view regenerates the
            // items so that anything reading ItemWidth sees the new value.
            this.Picker.Items.Refresh();
        }

        private void ThisColorPicker_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateItemWidth();
        }

        private void Picker_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            UpdateItemWidth();
        }

        private void Picker_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            UpdateItemWidth();
        }

        private void Picker_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateItemWidth();
        }

    }
}
