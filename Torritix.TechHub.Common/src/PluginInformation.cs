namespace Torritix.TechHub.Common;

/// <summary>Comm Manager Application Manager PluginInfo.</summary>
public static class PluginInformation
{
    /// <summary>Analytics plugin info.</summary>
    public struct Analytics
    {
        /// <summary>AlertManager plugin info.</summary>
        public struct AlertManager
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{9db632b8-6544-4bff-bc05-786db0b30f8f}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>AnalysisManager plugin info.</summary>
        public struct AnalysisManager
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{c7be32e6-670a-4e0d-8752-c895859bbe0b}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>DataManager plugin info.</summary>
        public struct DataManager
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{7655467a-8988-4e0b-879a-db79ca2d6c4a}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>ClientRequestHandler plugin info.</summary>
        public struct ClientRequestHandler
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{e42712de-b325-4513-961f-46d454d00e43}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }
    }

    /// <summary>Comm Manager Commodity PluginInfo.</summary>
    public struct Commodity
    {
        /// <summary>CommodityManager plugin info.</summary>
        public struct CommodityManager
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{f76b9737-7e3a-482d-9b95-4c6d517bb8b7}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>ClientRequestHandler plugin info.</summary>
        public struct ClientRequestHandler
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{b958ae4e-12bd-4135-afe3-6c4843a093c7}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>DataManager plugin info.</summary>
        public struct DataManager
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{a9071903-ac2d-4051-9a8f-9e213a3dce96}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }
    }

    /// <summary>Comm Manager Instrumentation PluginInfo.</summary>
    public struct Instrumentation
    {
        /// <summary>CollectionManager plugin info.</summary>
        public struct CollectionManager
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{a7036587-de7b-46a5-a946-647c1916408d}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>DataManager plugin info.</summary>
        public struct DataManager
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{2f2b6c6b-b306-4a6c-933a-71ac7ae1db30}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>ClientRequestHandler plugin info.</summary>
        public struct ClientRequestHandler
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{8328a7f0-21b0-41cd-85bf-7e019afd273d}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>UserProcessProxy plugin info.</summary>
        public struct UserProcessProxy
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{9fe95920-fd79-4401-a936-24e230bd82e8}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }
    }

    /// <summary>Comm Manager Diagnostics PluginInfo.</summary>
    public struct Diagnostics
    {
        /// <summary>DiagnosticManager plugin info.</summary>
        public struct DiagnosticManager
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{4c72ca2a-9a61-40f1-8805-ffef3b3ecf8f}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>DataManager plugin info.</summary>
        public struct DataManager
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{cb149472-34f2-4f52-8229-9bcb6f0fc80f}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>ClientRequestHandler plugin info.</summary>
        public struct ClientRequestHandler
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{df67dc9e-bb40-41f2-8e21-438db362a968}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }
    }

    /// <summary>Comm Manager Data Manager PluginInfo.</summary>
    public struct DataManager
    {
        /// <summary>DataStorePlugin plugin info.</summary>
        public struct DataStorePlugin
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{024189cd-e1fe-49a9-b07e-e0d9ac262945}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>SecureFileStorePlugin plugin info.</summary>
        public struct SecureFileStorePlugin
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{c073f24f-5935-4be4-a5ad-ae7233b8e554}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }
    }

    /// <summary>Comm Manager Transmission PluginInfo.</summary>
    public struct Transmission
    {
        /// <summary>TransmissionManager plugin info.</summary>
        public struct TransmissionManager
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{f92f513c-78cd-46ca-88a3-8dca12e24ae0}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>ClientRequestHandler plugin info.</summary>
        public struct ClientRequestHandler
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{1c7af1c7-95e9-4db4-b049-7350c2f82a2a}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>DataManager plugin info.</summary>
        public struct DataManager
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{755fa043-3b6c-45c6-8eb5-8b5a80e0ea14}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>PrivacyPlugin plugin info.</summary>
        public struct PrivacyPlugin
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{d0187e3d-e664-4626-8dac-795fdbba9852}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }
    }

    /// <summary>Comm Manager Orchestration PluginInfo.</summary>
    public struct Orchestration
    {
        /// <summary>Orchestrator plugin info.</summary>
        public struct Orchestrator
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{f9e69511-0fdc-46b9-86b4-69993bcd314d}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>
        /// ConfigurationManager plugin info. Unlike the other Ids, this one is written in
        /// upper-case hex. Guid parsing ignores case, so Guid equals the value parsed from the
        /// lower-case form, but an ordinal comparison of the Id string against a lower-case form
        /// would not match. Id is a const, so its text is copied into calling assemblies at compile
        /// time, and changing it means rebuilding them. Guid is parsed once, in the struct's static
        /// initializer, so a malformed Id would fail on first access to the type.
        /// </summary>
        public struct ConfigurationManager
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{5B615E53-F9E3-4357-B08B-3A68CFC705B2}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }
    }

    /// <summary>Comm Manager ClientSdk PluginInfo.</summary>
    public struct ClientSdk
    {
        /// <summary>Instrumentation plugin info.</summary>
        public struct Instrumentation
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{8b6c68f2-2ea7-4081-9747-6f58b486cd52}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>Diagnostics plugin info.</summary>
        public struct Diagnostics
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{093215d0-955c-427f-a6b7-f2cb06bf032a}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>Analytics plugin info.</summary>
        public struct Analytics
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{30adf183-867b-4b30-8f61-691678321076}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>Transmission plugin info.</summary>
        public struct Transmission
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{9ffe3dcc-43c9-422d-bf91-1d76216c2382}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>Commodity plugin info.</summary>
        public struct Commodity
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{bbfe4df2-0231-47a6-afa1-c18603eac5aa}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }

        /// <summary>Instrument Plugin RENLABEX.</summary>
        public struct RENLABEX
        {
            /// <summary>Plugin category Id.</summary>
            public const string Id = "{7e77c4ca-d56d-429e-86d7-76975fc709a6}";

            /// <summary>Plugin category Id as Guid.</summary>
            public static readonly Guid Guid = new Guid(Id);
        }
    }
}
