namespace Torritix.UUE.UICommon.Controls
{
    /// <summary>
    /// The look of a <see cref="ToggleIconButton"/>.
    /// </summary>
    public enum ToggleIconButtonType
    {
        Default
    }
}
