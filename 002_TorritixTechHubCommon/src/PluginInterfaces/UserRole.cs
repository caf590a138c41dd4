namespace Torritix.TechHub.Common.PluginInterfaces;

/// <summary>Role of the user performing an operation.</summary>
public enum UserRole
{
    /// <summary>A user without administrative rights.</summary>
    NonAdmin = 1,

    /// <summary>A user with administrative rights.</summary>
    Admin = 2
}
