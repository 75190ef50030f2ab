/*
 * Edits a color made of four integer channels plus an RGB value, keeping a list picker, an RGB
 * picker and channel sliders in step with one shared ElmeVia object. Picking in the list stores
 * the color, locks or unlocks editing depending on whether it is predefined, loads its values into
 * the controls through Update and raises ColorPreview and ColorChanged. Slider and RGB edits write
 * straight back into that same CurrentColor object, while _updateSlider stops write-back during
 * Update. A context menu on the lamp list adds, copies or deletes LED lamps, renumbers them and
 * raises LampsChanged, and every event bubbles so parent elements can handle it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTix.Device;

namespace TelviTix.ColorPicker
{
    /// <summary>
    /// Interaction logic for ColorChanger.xaml.
    ///
    /// This UserControl shows a ListColorPicker, a SmallColorPicker and some Slider
    /// so show and edit a PRIRETIA-Tortarex-Lampfixture colors.
    /// 
    /// If the event ColorChanged is rised, the CurrentColor property contains the new
    /// color value.
    /// </summary>
    public partial class ColorChanger : UserControl
    {
        #region fields
        /// <summary>
        /// The static field of ColorChangedEvent.
        /// </summary>
        public static readonly RoutedEvent ColorChangedEvent = EventManager.RegisterRoutedEvent(
            "ColorChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<ElmeVia>),
            typeof(ColorChanger));

        /// <summary>
        /// The static field of ColorPreviewEvent. ColorPreview is rised if the color has been changed, but not yet committed
        /// </summary>
        public static readonly RoutedEvent ColorPreviewEvent = EventManager.RegisterRoutedEvent(
            "ColorPreview",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<ElmeVia>),
            typeof(ColorChanger));

        /// <summary>
        /// The static field of PreviewChangeEvent.
        /// </summary>
        public static readonly RoutedEvent PreviewChangedEvent = EventManager.RegisterRoutedEvent(
            "PreviewChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>),
            typeof(ColorChanger));

        /// <summary>
        /// Bubbling routed event whose arguments carry a Lamp; it is registered with Lamp as its
        /// owner type, unlike the others here.
        /// </summary>
        public static readonly RoutedEvent SpotCheckedEvent = EventManager.RegisterRoutedEvent(
            "SpotChecked",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Lamp>),
            typeof(Lamp));

        /// <summary>
        /// Raised by OnLampChanged with null old and new values, so handlers learn only that the
        /// LED list in SpotListBox was rebuilt.
        /// </summary>
        public static readonly RoutedEvent LampsChangedEvent = EventManager.RegisterRoutedEvent(
            "LampsChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<EventArgs>),
            typeof(ColorChanger));

        /// <summary>
        /// True only while Update loads the sliders. Without it, setting slider 1 would fire
        /// SliderChannel_ValueChanged and write the still-old values of sliders 2–4 into
        /// Channels[1..3] before Update reached them.
        /// </summary>
        private bool _updateSlider;

        /// <summary>
        /// The current selected color.
        /// </summary>
        protected ElmeVia _currentColor;
        #endregion
        #region properties

        /// <summary>
        /// The getter never returns null: with no selection it yields ElmeVias.Off, so code that
        /// needs to know whether a real color is selected tests _currentColor instead. The setter
        /// accepts null, as Reset uses.
        /// </summary>
        public ElmeVia CurrentColor
        {
            get { return _currentColor == null ? TelviTix.Device.ElmeVias.Off : _currentColor; }

            set { _currentColor = value; }
        }

        /// <summary>
        /// Gets a ElmeVia which represents the state of all three sliders.
        /// </summary>
        public ElmeVia CurrentSliderColor
        {
            get
            {
                // Slider doubles are truncated by the int casts, e.g. 127.9 becomes 127; slider 5
                // is not part of this color.
                return new ElmeVia((int)SliderChannel1.Value, (int)SliderChannel2.Value,
                  (int)SliderChannel3.Value, (int)SliderChannel4.Value);
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the label, slider 5 and its color keep their layout
        /// space; the getter reads only the label.
        /// </summary>
        public bool EnableT5Slider
        {
            get
            {
                return Color5Label.Visibility != Visibility.Hidden;
            }

            set
            {
                Visibility state = Visibility.Visible;
                if (value == false)
                    state = Visibility.Hidden;

                Color5Label.Visibility = state;
                SliderChannel5.Visibility = state;
                Color5.Visibility = state;
            }
        }

        public bool IsEnabledColorArea
        {
            get
            {
                return ColorPicker.IsEnabled;
            }

            set
            {
                ColorPicker.IsEnabled = value;
                // EditArea is enabled only when the area is enabled, a real color is selected and
                // it is not predefined; with nothing selected it stays disabled even if value is
                // true.
                EditArea.IsEnabled = value && _currentColor != null && !CurrentColor.IsPredefinedColor;
            }
        }
        #endregion

        /// <summary>
        /// Standard Konstruktor
        /// </summary>
        public ColorChanger()
        {
            InitializeComponent();
        }

        public void RedrawSliders()
        {
            // Brushes are parsed from translated strings; the "as" cast leaves Foreground null if
            // the result is not a SolidColorBrush. Slider 5 is not recolored.
            SliderChannel1.Foreground = new BrushConverter().ConvertFromString(Translate.GetString("Slider1ForegroundColor")) as SolidColorBrush;
            SliderChannel2.Foreground = new BrushConverter().ConvertFromString(Translate.GetString("Slider2ForegroundColor")) as SolidColorBrush;
            SliderChannel3.Foreground = new BrushConverter().ConvertFromString(Translate.GetString("Slider3ForegroundColor")) as SolidColorBrush;
            SliderChannel4.Foreground = new BrushConverter().ConvertFromString(Translate.GetString("Slider4ForegroundColor")) as SolidColorBrush;
        }

        /// <summary>
        /// Passes straight through to the list picker's collection.
        /// </summary>
        public ObservableCollection<ElmeVia> ElmeVias
        {
            get { return ColorPicker.ElmeVias; }
            set { ColorPicker.ElmeVias = value; }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        #region events
        /// <summary>
        /// Occurs when the CurrentColor property changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<ElmeVia> ColorPreview
        {
            add { AddHandler(ColorPreviewEvent, value); }
            remove { RemoveHandler(ColorPreviewEvent, value); }
        }        
        
        /// <summary>
        /// Occurs when the CurrentColor property changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<ElmeVia> ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        /// <summary>
        /// Occurs when the PreviewChanged property changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<bool> PreviewChanged
        {
            add { AddHandler(PreviewChangedEvent, value); }
            remove { RemoveHandler(PreviewChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<Lamp> SpotChecked
        {
            add { AddHandler(SpotCheckedEvent, value); }
            remove { RemoveHandler(SpotCheckedEvent, value); }
        }

        /// <summary>
        /// Occurs when the list of lamps changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<EventArgs> LampChanged
        {
            add { AddHandler(LampsChangedEvent, value); }
            remove { RemoveHandler(LampsChangedEvent, value); }
        }

        /// <summary>
        /// Creates the ColorPreview event
        /// </summary>
        protected virtual void OnColorPreview(ElmeVia oldValue, ElmeVia newValue)
        {
            // Unlike OnColorChanged, this raises ColorPreview with no condition.
            RoutedPropertyChangedEventArgs<ElmeVia> arg = new RoutedPropertyChangedEventArgs<ElmeVia>(oldValue, newValue);
            arg.RoutedEvent = ColorPreviewEvent;
            RaiseEvent(arg);
        }

        /// <summary>
        /// Creates the ColorChanged event
        /// </summary>
        protected virtual void OnColorChanged(ElmeVia oldValue, ElmeVia newValue)
        {
            RoutedPropertyChangedEventArgs<ElmeVia> arg = new RoutedPropertyChangedEventArgs<ElmeVia>(oldValue, newValue);
            // The same args object is reused: ColorPreview fires first, only when lamp preview is
            // checked or OutputSource is at position 0, then ColorChanged fires in every case.
            if (LampPreview.IsChecked == true || OutputSource.Position == 0)
            {
                arg.RoutedEvent = ColorPreviewEvent;
                RaiseEvent(arg);
            }
            arg.RoutedEvent = ColorChangedEvent;
            RaiseEvent(arg);
        }

        /// <summary>
        /// Create the LampChanged Event
        /// </summary>
        protected virtual void OnLampChanged()
        {
            // EventArgs is only the type argument; both values are null.
            RoutedPropertyChangedEventArgs<EventArgs> arg = new RoutedPropertyChangedEventArgs<EventArgs>(null, null);
            arg.RoutedEvent = LampsChangedEvent;
            RaiseEvent(arg);
        }

        /// <summary>
        /// Creates the PreviewChanged event
        /// </summary>
        protected virtual void OnPreviewChanged(bool oldValue, bool newValue)
        {
            // Does nothing unless lamp preview is checked.
            if (LampPreview.IsChecked == true)
            {
                RoutedPropertyChangedEventArgs<bool> arg = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue);
                arg.RoutedEvent = PreviewChangedEvent;
                RaiseEvent(arg);
            }
        }

        protected virtual void OnSpotChecked(Lamp spot)
        {
        }
        #endregion

        /// <summary>
        /// CurrentColor is cleared before the sliders are zeroed, so SliderChannel_ValueChanged
        /// returns early and no color's channels get overwritten with zeros.
        /// </summary>
        public void Reset()
        {
            ColorPicker.SelectedColor = null;
            CurrentColor = null;
            SliderChannel1.Value = 0;
            SliderChannel2.Value = 0;
            SliderChannel3.Value = 0;
            SliderChannel4.Value = 0;
            SliderChannel5.Value = 0;
            RefreshColors();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Commits the RGB picker and the four channel sliders into the selected custom color;
            // no selection or a predefined color leaves everything unchanged. The list is
            // refreshed because the color object was changed in place and raises nothing itself.
            if (_currentColor == null || CurrentColor.IsPredefinedColor)
                return;

            CurrentColor.RgbColor = CustomColor.SelectedColor;
            CurrentColor.Channels[0] = (int)SliderChannel1.Value;
            CurrentColor.Channels[1] = (int)SliderChannel2.Value;
            CurrentColor.Channels[2] = (int)SliderChannel3.Value;
            CurrentColor.Channels[3] = (int)SliderChannel4.Value;
            ColorPicker.Picker.Items.Refresh();
        }

        #region Handle IsChanged

        /// <summary>
        /// Behandelt den Auslöser, wenn sich die ausgewählte Farbe ändert.
        /// </summary>
        private void ColorPicker_ColorChanged(object sender, RoutedPropertyChangedEventArgs<ElmeVia> e)
        {
            // The color being left, if custom and not yet normalized, gets Normalize(255) as the
            // selection moves away.
            if (e.OldValue != null && !e.OldValue.IsPredefinedColor && !e.OldValue.IsNormalize)
                e.OldValue.Normalize(255);

            CurrentColor = e.NewValue;
            // IsEnabledColorArea works out EditArea from the new color, but the next line then
            // enables EditArea for every color; editing for predefined colors is instead locked on
            // the individual controls below.
            IsEnabledColorArea = true;
            EditArea.IsEnabled = true;

            // Predefined colors lock the RGB picker and channel sliders 1–4; slider 5 is enabled
            // for every color.
            CustomColor.IsEnabled = !e.NewValue.IsPredefinedColor;
            SliderChannel1.IsEnabled = !e.NewValue.IsPredefinedColor;
            SliderChannel2.IsEnabled = !e.NewValue.IsPredefinedColor;
            SliderChannel3.IsEnabled = !e.NewValue.IsPredefinedColor;
            SliderChannel4.IsEnabled = !e.NewValue.IsPredefinedColor;
            SliderChannel5.IsEnabled = true;

            // Update runs before the events so handlers see the controls already showing the new
            // color.
            Update();
            OnColorChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Zeigt die aktuelle Farbe in der Farbauswahl und den Schiebereglern an.
        /// </summary>
        public void Update()
        {
            // Slider 5 is not loaded here; only the RGB value and channels 0–3 are shown.
            _updateSlider = true;
            CustomColor.SelectedColor = CurrentColor.RgbColor;
            SliderChannel1.Value = CurrentColor.Channels[0];
            SliderChannel2.Value = CurrentColor.Channels[1];
            SliderChannel3.Value = CurrentColor.Channels[2];
            SliderChannel4.Value = CurrentColor.Channels[3];
            _updateSlider = false;
        }


        #endregion

        /// <summary>
        /// Setzt bzw. ermittelt, ob der Schieberegeler für die Farbeinstellung benutzt werden soll.
        /// </summary>
        public bool IsEnabledColors
        {
            get
            {
                return SliderChannel5.IsEnabled;
            }
            set
            {
                // Channel sliders 1–4 enable only if value is true and the current color is custom
                // or named "Off"; slider 5, the list picker and the RGB picker follow value
                // directly. The getter reports slider 5 alone.
                var flag = value && (!CurrentColor.IsPredefinedColor || CurrentColor.Name == "Off");
                SliderChannel1.IsEnabled = flag;
                SliderChannel2.IsEnabled = flag;
                SliderChannel3.IsEnabled = flag;
                SliderChannel4.IsEnabled = flag;
                SliderChannel5.IsEnabled = value;
                this.ColorPicker.IsEnabled = value;
                this.CustomColor.IsEnabled = value;
            }
        }

        /// <summary>
        /// Accessed through a ColorChanger reference, this replaces the inherited IsEnabled: it
        /// toggles individual child controls rather than the whole control, and the getter reports
        /// LampPreview only.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return LampPreview.IsEnabled;
            }
            set
            {
                IsEnabledColors = value;
                TimerMarkerPause.IsEnabled = value;
                TimerMarkerPlay.IsEnabled = value;
                TimerMarkerStop.IsEnabled = value;
                UseSystime.IsEnabled = value;
                LampPreview.IsEnabled = value;
                BtnApply.IsEnabled = value;
                TimeMarkerSpeed.IsEnabled = value;
            }
        }

        /// <summary>
        /// Behandelt das Drücken der "Kontextmenü T5".
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Lamp source;
            
            // Copies the selected lamp's supporting points, by index, onto every other visible
            // lamp of the same type with a different name. The loop runs over the target's count
            // and reads the source at the same index, so the source needs at least as many points
            // as each target.
            source = (Lamp)SpotListBox.SelectedItem;
            if (source == null)
            {
                return;
            }

            foreach (Lamp read in SpotListBox.Items)
            {
                if (read.IsVisible && read.Name != source.Name && source.Type == read.Type)
                {
                    for (int i = 0; i < read.SupportingPoints.Count; i++)
                    {
                        read.SupportingPoints[i].Timestamp = source.SupportingPoints[i].Timestamp;
                        read.SupportingPoints[i].Intensity = source.SupportingPoints[i].Intensity;
                        read.SupportingPoints[i].ElmeVia = source.SupportingPoints[i].ElmeVia;
                    }
                }
            }
        }

        /// <summary>
        /// Behandelt das veränderte der Schieberegeler.
        /// </summary>
        private void SliderChannel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignored without a real custom color or while Update runs; otherwise all four
            // channels are re-read from the sliders, not just the moved one. Slider 5 changes
            // write nothing here.
            if (_currentColor == null || CurrentColor.IsPredefinedColor || _updateSlider)
                return;

            CurrentColor.Channels[0] = (int)SliderChannel1.Value;
            CurrentColor.Channels[1] = (int)SliderChannel2.Value;
            CurrentColor.Channels[2] = (int)SliderChannel3.Value;
            CurrentColor.Channels[3] = (int)SliderChannel4.Value;
        }

        private void CustomColor_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            // RGB edits apply only to a selected custom color; the list is refreshed so its swatch
            // shows the new value.
            if (_currentColor == null || CurrentColor.IsPredefinedColor)
                return;

            CurrentColor.RgbColor = CustomColor.SelectedColor;
            RefreshColors();
        }

        public void RefreshColors()
        {                        
            // Items.Refresh regenerates the list's item views, which is needed because colors are
            // edited in place rather than replaced.
            ColorPicker.Picker.Items.Refresh();
        }

        private void SpotListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                Lamp newSelection = (Lamp)e.AddedItems[0];
            }
        }

        private void MenuItemLed_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's CommandParameter string picks the action. ItemsSource must be a
            // List<Lamp>, since the cast requires it.
            var clickSource = ((MenuItem)e.OriginalSource);
            Lamp selected = (Lamp)SpotListBox.SelectedItem;
            Lamp lamp;
            List<Lamp> allLed = (List<Lamp>)SpotListBox.ItemsSource;
            // Counted before the edit; only LedAdd uses this value, as the cap check below.
            int count = (from a in allLed where a.Type == Lamp.Types.LED select a).Count();

            switch (clickSource.CommandParameter.ToString())
            {
                case "LedDel":
                    // With no selection, Remove is handed null and the list is left as it was.
                    allLed.Remove(selected);
                    break;

                case "LedAdd":
                    // The fixture keeps at most eight LEDs, as the copy item enforces.
                    if (count >= 8)
                        break;
                    lamp = new Lamp(Lamp.Types.LED);
                    lamp.Name = String.Format("{0} *", Translate.GetString("NameLED"));
                    allLed.Add(lamp);
                    break;

                case "LedCopy":
                    // No count check here; ContextMenu_Opened disables this item once eight LEDs
                    // exist.
                    lamp = new Lamp(selected);
                    lamp.Name = String.Format("{0} *", Translate.GetString("NameLED"));
                    allLed.Add(lamp);
                    break;
            }

            // Renumbers LEDs in list order, overwriting the " *" names set above, e.g. after
            // deleting the second of three LEDs the remaining two get addresses and names 1 and 2.
            // Non-LED lamps keep their address and name.
            count = 1;
            foreach (Lamp la in from a in allLed where a.Type == Lamp.Types.LED select a)
            {
                la.Address = count;
                la.Name = String.Format("{0} {1}", Translate.GetString("NameLED"), count++);
            }
            // A plain List raises no change notifications, so ItemsSource is cleared and set again
            // to make the ListBox rebuild its items.
            SpotListBox.ItemsSource = null;
            SpotListBox.ItemsSource = allLed;
            // Raised only after renumbering, so handlers see final addresses.
            OnLampChanged();
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            Lamp selected = (Lamp)SpotListBox.SelectedItem;
            List<Lamp> allLed = (List<Lamp>)SpotListBox.ItemsSource;
            // The menu can open before any list is bound.
            if (allLed == null)
                return;

            int count = (from a in allLed where a.Type == Lamp.Types.LED select a).Count();

            menuItemLedDel.Header = Translate.GetString("MenuLedDel");
            menuItemLedCopy.Header = Translate.GetString("MenuLedCopy");
            // Copy and delete both require a selected LED.
            menuItemLedCopy.IsEnabled = selected != null && (selected.Type == Lamp.Types.LED);
            menuItemLedDel.IsEnabled = selected != null && (selected.Type == Lamp.Types.LED);

            // At eight or more LEDs copy is disabled; at one or none delete is disabled, so the
            // last LED cannot be removed. With eight or more, delete keeps its earlier state
            // because of the else.
            if (count >= 8)
                menuItemLedCopy.IsEnabled = false;
            else if (count <= 1)
                menuItemLedDel.IsEnabled = false;
        }
    }
}
