/*
 * WPF control that draws a battery fill bar and derives charge flags from ChargeLevel. Setting
 * ChargeLevel runs UpdateControl, which sizes and places rectChargeLevel on its Canvas and
 * recomputes the read-only IsFullCharge and IsLowBattery. Setting IsOperational to false pushes
 * ChargeLevel back to -1, and that same callback then collapses the bar. IsCharging and
 * IsPluggedIn have no callbacks and only hold values for bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Controls
{
    /// <summary>
    /// UserControl to display battery charge info: the battery level, and whether it's charging
    /// </summary>
    public partial class BatteryChargeInfoControl : UserControl
    {
        /// <summary>
        /// Size in pixels of the bar at 100 percent. OffsetY is the bar's Canvas top when full, so
        /// the bar's bottom always sits at 132 + 20 = 152.
        /// </summary>
        private const double TotalWidth = 67;
        private const double TotalHeight = 132;
        private const double OffsetY = 20;
        /// <summary>
        /// -1 marks a level that is unknown or unavailable, and it is also the registered default
        /// for ChargeLevel.
        /// </summary>
        private const int DefaultChargeValue = -1;
        private const int FullChargeValue = 100;
        private const int LowBatteryValue = 20;

        /// <summary>
        /// UpdateControl runs only when the stored value actually changes, so setting the same
        /// level again does not redraw.
        /// </summary>
        public static readonly DependencyProperty ChargeLevelProperty =
            DependencyProperty.Register($"{nameof(ChargeLevel)}", typeof(int), typeof(BatteryChargeInfoControl), new PropertyMetadata(DefaultChargeValue, new PropertyChangedCallback(UpdateControl)));

        public static readonly DependencyProperty IsChargingProperty =
            DependencyProperty.Register($"{nameof(IsCharging)}", typeof(bool), typeof(BatteryChargeInfoControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsPluggedInProperty =
            DependencyProperty.Register($"{nameof(IsPluggedIn)}", typeof(bool), typeof(BatteryChargeInfoControl), new PropertyMetadata(false));

        /// <summary>
        /// The keys are internal, so only this assembly can write these flags. The public getters
        /// read through each key's DependencyProperty.
        /// </summary>
        internal static readonly DependencyPropertyKey IsFullChargePropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(IsFullCharge), typeof(bool), typeof(BatteryChargeInfoControl), new PropertyMetadata(false));

        internal static readonly DependencyPropertyKey IsLowBatteryPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(IsLowBattery), typeof(bool), typeof(BatteryChargeInfoControl), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true. UpdateChargeLevel runs only when the value changes.
        /// </summary>
        public static readonly DependencyProperty IsOperationalProperty =
            DependencyProperty.Register($"{nameof(IsOperational)}", typeof(bool), typeof(BatteryChargeInfoControl), new PropertyMetadata(true, new PropertyChangedCallback(UpdateChargeLevel)));

        public BatteryChargeInfoControl()
        {
            this.InitializeComponent();
        }

        public int ChargeLevel
        {
            get { return (int)this.GetValue(ChargeLevelProperty); }
            set { this.SetValue(ChargeLevelProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the battery is charging
        /// </summary>
        public bool IsCharging
        {
            get { return (bool)this.GetValue(IsChargingProperty); }
            set { this.SetValue(IsChargingProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the battery is plugged in
        /// </summary>
        public bool IsPluggedIn
        {
            get { return (bool)this.GetValue(IsPluggedInProperty); }
            set { this.SetValue(IsPluggedInProperty, value); }
        }

        public bool IsFullCharge
        {
            get { return (bool)this.GetValue(IsFullChargePropertyKey.DependencyProperty); }

            private set { this.SetValue(IsFullChargePropertyKey, value); }
        }

        public bool IsLowBattery
        {
            get { return (bool)this.GetValue(IsLowBatteryPropertyKey.DependencyProperty); }

            private set { this.SetValue(IsLowBatteryPropertyKey, value); }
        }

        public bool IsOperational
        {
            get { return (bool)this.GetValue(IsOperationalProperty); }
            set { this.SetValue(IsOperationalProperty, value); }
        }

        private static void UpdateControl(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BatteryChargeInfoControl batteryChargeInfo = (BatteryChargeInfoControl)d;
            int newValue = batteryChargeInfo.ChargeLevel;
            Rectangle chargeLevel = batteryChargeInfo.rectChargeLevel;

            // -1 or any lower value gives a zero-size bar. The Canvas top keeps whatever value it
            // had before.
            if (newValue <= DefaultChargeValue)
            {
                chargeLevel.Width = 0;
                chargeLevel.Height = 0;
            }
            else
            {
                chargeLevel.Width = TotalWidth;
                // Example: a level of 50 gives 0.5 × 132 = 66 pixels of height and a top of 132 −
                // 66 + 20 = 86, so the bar grows upward from 152. Levels above 100 are not
                // clamped, so the bar runs past the 132-pixel area.
                double chargeHeight = (newValue / 100.0) * TotalHeight;
                chargeLevel.Height = chargeHeight;
                Canvas.SetTop(chargeLevel, TotalHeight - chargeHeight + OffsetY);
            }

            // Only exactly 100 counts as full.
            bool isFullCharge = newValue == FullChargeValue;
            batteryChargeInfo.SetValue(IsFullChargePropertyKey, isFullCharge);

            // True at 20 or below. That includes the -1 that is set when the battery is not
            // operational.
            bool isLowBattery = newValue <= LowBatteryValue;
            batteryChargeInfo.SetValue(IsLowBatteryPropertyKey, isLowBattery);
        }

        private static void UpdateChargeLevel(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a switch to false acts here. Switching back to true leaves ChargeLevel at -1
            // until a new level is set.
            if (!(bool)e.NewValue)
            {
                ((BatteryChargeInfoControl)d).SetValue(ChargeLevelProperty, DefaultChargeValue);
            }
        }
    }
}
