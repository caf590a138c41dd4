using System.Windows.Controls;
using System.Windows.Markup;
using Torritix.Client.Framework.UX.WPF.Controls;

namespace Torritix.UUE.UICommon.UserControls
{
    /// <summary>
    /// The card's look is a template (CardControlNew.xaml, read at run time) rather than compiled content, so the
    /// pages that put their own named elements inside a card compile (a compiled-XAML user control can't hold them).
    /// </summary>
    public partial class CardControlNew
    {
        private static ControlTemplate _cardTemplate;

        private void InitializeComponent()
        {
            if (_cardTemplate == null)
            {
                using var stream = typeof(CardControlNew).Assembly.GetManifestResourceStream("Torritix.UUE.UICommon.UserControls.CardControlNew.xaml");
                _cardTemplate = (ControlTemplate)XamlReader.Load(stream);
            }

            Template = _cardTemplate;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("expander") is Expander expander)
            {
                expander.Loaded += UXExpander_Loaded;
                expander.Expanded += UXExpander_Expanded;
            }

            if (GetTemplateChild("toggle") is UXToggleSwitch toggle)
            {
                toggle.Click += CardToggleButton_Click;
                toggle.KeyDown += OnToggle_OnKeyDown;
            }
        }
    }
}
