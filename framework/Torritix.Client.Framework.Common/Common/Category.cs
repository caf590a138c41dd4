namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// The category a plugin declares in its <see cref="Annotations.PluginAttribute"/> (the console groups plugins by it).
    /// </summary>
    public enum Category
    {
        Default = 0,
        Advanced,
        ApplicationHelper,
        Bundle,
        Console,
        Consumer,
        ContentApp,
        CoreServices,
        HardwareManagement,
        Home,
        ManagedBehaviour,
        OPERATIONS,
        Other,
        Plugin,
        Plugins,
        Post,
        Product,
        Service,
        System,
        SystemPerformance,
        ThirdParty,
        TorritixApplications,
        Util,
        Utility,
        UtilityServices,
        Ux,
        demo,
        thin_client_component
    }
}
