namespace Torritix.UUE.CoreCommon.Toasts;

/// <summary>
/// SDK(TH) deliver a notifcation string to toast plugin, need to convert notification xml to toast view specific class.
/// </summary>
public interface IToastConverter
{
    /// <summary>
    /// The resource lookup turns string keys into text during conversion.
    /// </summary>
    ToastConverterResult Convert(string notification, Func<string, string> getResourceString);
    /// <summary>
    /// Returns the bound values as a name-to-value dictionary.
    /// </summary>
    Dictionary<string, string> GetBindValues(string notification, Func<string, string> getResourceString);
}
