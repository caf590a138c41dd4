namespace Torritix.TechHub.Common.PluginInterfaces;

/// <summary>Role of the user performing an operation.</summary>
public enum UserRole
{
    /// <summary>A user without administrative rights.</summary>
    NonAdmin = 1,

    /// <summary>A user with administrative rights.</summary>
    Admin = 2,

    /// <summary>A user's choice (configuration profiles).</summary>
    User = 3,

    /// <summary>A plugin acting on its own.</summary>
    Plugin = 4
}
