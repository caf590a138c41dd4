/*
 * Declares the update settings that Configuration implements, so callers never touch their stored
 * form.
 */
namespace Torritix.Client.Framework.Plugin.Update.Configurations
{
    using System;

    public interface IConfiguration
    {
        bool IsEnabled { get; set; }

        DateTime? EnableAt { get; set; }

        ComponentConsent[] ComponentConsent { get; set; }

        string[] ComponentIDs { get; set; }

        ComponentPostpone[] ComponentPostpone { get; set; }
    }
}
