namespace Torritix.UUE.UICommon.Controls
{
    // The constructors of the automation peers: each keeps the control it speaks for.
    public partial class CustomUXCheckboxAutomationPeer
    {
        public CustomUXCheckboxAutomationPeer(CustomUXCheckbox owner) : base(owner)
        {
            o = owner;
        }
    }

    public partial class TextBlockControlAutomationPeer
    {
        public TextBlockControlAutomationPeer(TextBlockControl owner) : base(owner)
        {
            r = owner;
        }
    }
}
