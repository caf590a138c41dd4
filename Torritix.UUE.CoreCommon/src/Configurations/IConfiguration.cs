namespace Torritix.UUE.CoreCommon.Configurations
{
    /// <summary>Interface for configuration.</summary>
    public interface IConfiguration
    {
        /// <summary>Gets or sets a value indicating whether the module enabled.</summary>
        ///
        /// <value>True if module enabled, false if not.</value>
        bool ModuleEnabled { get; set; }
    }
}
