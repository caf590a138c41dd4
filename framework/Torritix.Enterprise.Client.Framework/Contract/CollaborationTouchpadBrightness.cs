namespace Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad
{
    /// <summary>
    /// The brightness of the collaboration touchpad's LEDs (the middle level is Med).
    /// </summary>
    public enum LedBrightnessLevel
    {
        Off = 0,
        Low = 1,
        Med = 2,
        MiddleLevel = Med,
        High = 3,
        Full = 4,
    }
}
