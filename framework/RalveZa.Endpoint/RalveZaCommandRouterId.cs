using System;
using Torritix.Enterprise.Client.Framework.Link;

namespace RalveZa.Endpoint
{
    /// <summary>
    /// The command router of the RalveZa agent, which its UI and CLI call.
    /// </summary>
    public sealed class RalveZaCommandRouterId : CommandRouterId<RalveZaCommandRouterId>
    {
        private RalveZaCommandRouterId(Guid id) : base(id)
        {
        }

        public static readonly RalveZaCommandRouterId System = new RalveZaCommandRouterId(new Guid("{7B0C9C52-3C1E-4F4B-9B7E-2D6A51E8F3A4}"));
    }
}
