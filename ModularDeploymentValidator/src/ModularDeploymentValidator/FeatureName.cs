namespace ModularDeploymentValidator
{
    /// <summary>
    /// The features the validator reports in "features=...".
    /// </summary>
    internal enum FeatureName
    {
        Display,
        PurchasedApps,
        Power,
        PresenceDetection,
        Collaboration
    }
}
