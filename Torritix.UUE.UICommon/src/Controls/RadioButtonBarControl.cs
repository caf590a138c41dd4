using System.Collections;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torritix.UUE.UICommon.Controls
{
    /// <summary>
    /// A row of radio buttons, one per item of ItemSource: IsSelectedPropertyPath names the item's selected flag,
    /// ItemIconPath its icon; CheckedCommand runs when one is checked. The text styles are named by key.
    /// </summary>
    public class RadioButtonBarControl : ItemsControl
    {
        public static readonly DependencyProperty ItemSourceProperty = DependencyProperty.Register(
            "ItemSource", typeof(IEnumerable), typeof(RadioButtonBarControl), new PropertyMetadata(null, (d, e) => ((RadioButtonBarControl)d).ItemsSource = (IEnumerable)e.NewValue));

        public static readonly DependencyProperty AccessibleTextProperty = DependencyProperty.Register(
            "AccessibleText", typeof(string), typeof(RadioButtonBarControl), new PropertyMetadata(null, (d, e) => AutomationProperties.SetName(d, (string)e.NewValue)));

        public static readonly DependencyProperty AccessibleDescriptionProperty = DependencyProperty.Register(
            "AccessibleDescription", typeof(string), typeof(RadioButtonBarControl), new PropertyMetadata(null, (d, e) => AutomationProperties.SetHelpText(d, (string)e.NewValue)));

        public static readonly DependencyProperty LabelInControlGapProperty = DependencyProperty.Register(
            "LabelInControlGap", typeof(double), typeof(RadioButtonBarControl), new PropertyMetadata(0d));

        public static readonly DependencyProperty SelectedTextBlockStyleProperty = DependencyProperty.Register(
            "SelectedTextBlockStyle", typeof(string), typeof(RadioButtonBarControl), new PropertyMetadata(null));

        public static readonly DependencyProperty UnSelectedTextBlockStyleProperty = DependencyProperty.Register(
            "UnSelectedTextBlockStyle", typeof(string), typeof(RadioButtonBarControl), new PropertyMetadata(null));

        public static readonly DependencyProperty IsSelectedPropertyPathProperty = DependencyProperty.Register(
            "IsSelectedPropertyPath", typeof(string), typeof(RadioButtonBarControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemIconPathProperty = DependencyProperty.Register(
            "ItemIconPath", typeof(string), typeof(RadioButtonBarControl), new PropertyMetadata(null));

        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(
            "GroupName", typeof(string), typeof(RadioButtonBarControl), new PropertyMetadata(null));

        public static readonly DependencyProperty CheckedCommandProperty = DependencyProperty.Register(
            "CheckedCommand", typeof(ICommand), typeof(RadioButtonBarControl), new PropertyMetadata(null));

        public static readonly DependencyProperty LayoutModeProperty = DependencyProperty.Register(
            "LayoutMode", typeof(string), typeof(RadioButtonBarControl), new PropertyMetadata(null));

        public IEnumerable ItemSource { get => (IEnumerable)GetValue(ItemSourceProperty); set => SetValue(ItemSourceProperty, value); }

        public string AccessibleText { get => (string)GetValue(AccessibleTextProperty); set => SetValue(AccessibleTextProperty, value); }

        public string AccessibleDescription { get => (string)GetValue(AccessibleDescriptionProperty); set => SetValue(AccessibleDescriptionProperty, value); }

        public double LabelInControlGap { get => (double)GetValue(LabelInControlGapProperty); set => SetValue(LabelInControlGapProperty, value); }

        public string SelectedTextBlockStyle { get => (string)GetValue(SelectedTextBlockStyleProperty); set => SetValue(SelectedTextBlockStyleProperty, value); }

        public string UnSelectedTextBlockStyle { get => (string)GetValue(UnSelectedTextBlockStyleProperty); set => SetValue(UnSelectedTextBlockStyleProperty, value); }

        public string IsSelectedPropertyPath { get => (string)GetValue(IsSelectedPropertyPathProperty); set => SetValue(IsSelectedPropertyPathProperty, value); }

        public string ItemIconPath { get => (string)GetValue(ItemIconPathProperty); set => SetValue(ItemIconPathProperty, value); }

        public string GroupName { get => (string)GetValue(GroupNameProperty); set => SetValue(GroupNameProperty, value); }

        public ICommand CheckedCommand { get => (ICommand)GetValue(CheckedCommandProperty); set => SetValue(CheckedCommandProperty, value); }

        public string LayoutMode { get => (string)GetValue(LayoutModeProperty); set => SetValue(LayoutModeProperty, value); }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is RadioButton;

        protected override DependencyObject GetContainerForItemOverride() => new RadioButton();

        /// <summary>Each button joins the group, shows its item, reflects the item's selected flag and runs CheckedCommand with the item.</summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var button = (RadioButton)element;
            button.GroupName = GroupName;
            button.Content = item;
            if (!string.IsNullOrEmpty(IsSelectedPropertyPath))
            {
                button.SetBinding(ToggleButtonIsChecked, new System.Windows.Data.Binding(IsSelectedPropertyPath) { Source = item, Mode = System.Windows.Data.BindingMode.OneWay });
            }

            button.Checked += (_, _) =>
            {
                if (CheckedCommand?.CanExecute(item) == true)
                {
                    CheckedCommand.Execute(item);
                }
            };
        }

        private static readonly DependencyProperty ToggleButtonIsChecked = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;
    }
}
