using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;


namespace Torritix.UUE.PresenceDetectionPlugin.UI.ExceptionHandling.Controls
{

    /// <summary>
    /// ErrorMessageDisplay Control
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ErrorMessageDisplay : UserControl
    {
        #region Variables

        /// <summary>
        /// Ok button dependency property
        /// </summary>
        public static readonly DependencyProperty ErrorOkButtonClickedProperty = DependencyProperty.Register(
        nameof(ErrorOkButtonClicked), typeof(bool),
        typeof(ErrorMessageDisplay));

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ErrorMessageDisplay()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///  Gets or sets Ok clicked
        /// </summary>
        public bool ErrorOkButtonClicked
        {
            get => (bool)GetValue(ErrorOkButtonClickedProperty);
            set => SetValue(ErrorOkButtonClickedProperty, value);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Captures ErrorOkButton clicked event
        /// </summary>
        /// <param name="sender">ErrorOkButton</param>
        /// <param name="e">Event arguements</param>
        private void ErrorOkButton_Clicked(object sender, RoutedEventArgs e)
        {
            // This is set to true only and never reset here, so a second click on OK raises no
            // further change until the consumer sets it back to false.
            ErrorOkButtonClicked = true;
        }

        #endregion
    }
}
