namespace Torritix.UUE.UICommon.UserControls
{
    /// <summary>
    /// The look of a <see cref="CardControlNew"/>.
    /// </summary>
    public enum CardControlStyle
    {
        Default
    }

    /// <summary>
    /// The text role of a <see cref="TextBlockLS"/>.
    /// </summary>
    public enum TextBlockType
    {
        Header
    }
}
