// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 ReportsControl: DateEdit DateTime/MaxValue/MaskUseAsDisplayFormat/EditValueChanging;
// CustomTableView: BaseEdit.GetOwnerEdit, PopupBaseEdit.StaysPopupOpen;
// GridDataViewer: FilterPopupEventArgs.ComboBoxEdit.ItemsSource, CustomComboBoxItem).
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DevExpress.Xpf.Editors
{
    /// <summary>Data of <see cref="BaseEdit.EditValueChanging"/>: set IsCancel to keep the old value.</summary>
    public class EditValueChangingEventArgs : EventArgs
    {
        internal EditValueChangingEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; private set; }

        public bool IsCancel { get; set; }
    }

    public delegate void EditValueChangingEventHandler(object sender, EditValueChangingEventArgs e);

    /// <summary>Base of the editors.</summary>
    public class BaseEdit : Control
    {
        /// <summary>The editor an element sits in (inherited down the element tree).</summary>
        public static readonly DependencyProperty OwnerEditProperty = DependencyProperty.RegisterAttached(
            "OwnerEdit", typeof(BaseEdit), typeof(BaseEdit), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public BaseEdit()
        {
            SetValue(OwnerEditProperty, this);
        }

        /// <summary>Raised before the edit value changes; the change is dropped when a handler sets IsCancel.</summary>
        public event EditValueChangingEventHandler EditValueChanging;

        public static BaseEdit GetOwnerEdit(DependencyObject d)
        {
            return (BaseEdit)d.GetValue(OwnerEditProperty);
        }

        internal bool RaiseEditValueChanging(object newValue)
        {
            var handler = EditValueChanging;
            if (handler == null)
                return true;
            var args = new EditValueChangingEventArgs(newValue);
            handler(this, args);
            return !args.IsCancel;
        }
    }

    /// <summary>Base of the editors with a drop-down.</summary>
    public class PopupBaseEdit : BaseEdit
    {
        public static readonly DependencyProperty StaysPopupOpenProperty = DependencyProperty.Register(
            "StaysPopupOpen", typeof(bool?), typeof(PopupBaseEdit), new PropertyMetadata(null));

        /// <summary>Keeps the drop-down open while focus goes elsewhere (a dialog opened from the drop-down).</summary>
        public bool? StaysPopupOpen
        {
            get { return (bool?)GetValue(StaysPopupOpenProperty); }
            set { SetValue(StaysPopupOpenProperty, value); }
        }
    }

    /// <summary>A date editor with a calendar drop-down (a WPF DatePicker inside).</summary>
    public class DateEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(
            "DateTime", typeof(DateTime), typeof(DateEdit),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceDateTime));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof(DateTime?), typeof(DateEdit), new PropertyMetadata(null));

        public static readonly DependencyProperty MaskUseAsDisplayFormatProperty = DependencyProperty.Register(
            "MaskUseAsDisplayFormat", typeof(bool), typeof(DateEdit), new PropertyMetadata(false));

        public DateEdit()
        {
            var picker = new FrameworkElementFactory(typeof(DatePicker));
            picker.SetBinding(DatePicker.SelectedDateProperty, new Binding("DateTime") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            picker.SetBinding(DatePicker.DisplayDateEndProperty, new Binding("MaxValue") { RelativeSource = RelativeSource.TemplatedParent });
            picker.SetBinding(IsEnabledProperty, new Binding("IsEnabled") { RelativeSource = RelativeSource.TemplatedParent });
            Template = new ControlTemplate(typeof(DateEdit)) { VisualTree = picker };
        }

        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        /// <summary>The latest date the calendar offers.</summary>
        public DateTime? MaxValue
        {
            get { return (DateTime?)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>Show the value in the edit mask's format (the stand-in shows the DatePicker's short date).</summary>
        public bool MaskUseAsDisplayFormat
        {
            get { return (bool)GetValue(MaskUseAsDisplayFormatProperty); }
            set { SetValue(MaskUseAsDisplayFormatProperty, value); }
        }

        private static object CoerceDateTime(DependencyObject d, object value)
        {
            var edit = (DateEdit)d;
            object old = edit.GetValue(DateTimeProperty);
            if (!Equals(old, value) && !edit.RaiseEditValueChanging(value))
                return old;
            return value;
        }
    }

    /// <summary>A combo box editor: a list of items to choose one from.</summary>
    public class ComboBoxEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(ComboBoxEdit), new PropertyMetadata(null));

        public ComboBoxEdit()
        {
            var list = new FrameworkElementFactory(typeof(ListBox));
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ItemsSource") { RelativeSource = RelativeSource.TemplatedParent });
            list.SetValue(ItemsControl.DisplayMemberPathProperty, "DisplayValue");
            list.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnSelectionChanged));
            Template = new ControlTemplate(typeof(ComboBoxEdit)) { VisualTree = list };
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>Raised when the user picks an item.</summary>
        internal event EventHandler<ItemChosenEventArgs> ItemChosen;

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var handler = ItemChosen;
            if (handler != null && e.AddedItems.Count > 0)
                handler(this, new ItemChosenEventArgs(e.AddedItems[0]));
        }
    }

    internal sealed class ItemChosenEventArgs : EventArgs
    {
        internal ItemChosenEventArgs(object item)
        {
            Item = item;
        }

        internal object Item { get; private set; }
    }

    /// <summary>An item of a combo box: the text shown and the value it stands for.</summary>
    public class CustomComboBoxItem
    {
        public object DisplayValue { get; set; }

        public object EditValue { get; set; }

        public override string ToString()
        {
            return DisplayValue == null ? string.Empty : DisplayValue.ToString();
        }
    }
}
