/*
 * Declares a router id type with a private constructor, so its only instance is System. System is
 * built from a fixed GUID and typed as the base CommandRouterId, which suits
 * ClientSettings.GetClient.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Enterprise.Client.Framework.Link;

namespace Torritix.UUE.CoreInterfaces.Settings
{
    [ExcludeFromCodeCoverage]
    public sealed class PluginCommandRouterId : CommandRouterId<PluginCommandRouterId>
    {
        PluginCommandRouterId(Guid guid) : base(guid) { }

        public static readonly CommandRouterId System = new PluginCommandRouterId(new Guid("{CF9CC346-43AC-4CFF-82F6-4FA4254B49B6}"));
    }
}
