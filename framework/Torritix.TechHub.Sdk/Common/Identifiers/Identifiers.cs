namespace Torritix.TechHub.Sdk.Common.Identifiers;

/// <summary>A datatype identity.</summary>
public sealed class DatatypeId : Identifier<DatatypeId>
{
    public DatatypeId(Guid value) : base(value) { }

    public DatatypeId(string value) : base(value) { }

    public static readonly DatatypeId Unknown = new(Guid.Empty);

    public static DatatypeId New() => new(Guid.NewGuid());
}

/// <summary>A client application identity.</summary>
public sealed class ClientAppId : Identifier<ClientAppId>
{
    public ClientAppId(Guid value) : base(value) { }

    public ClientAppId(string value) : base(value) { }

    /// <summary>Stands for every client app where a read gathers the data of all clients.</summary>
    public static readonly ClientAppId AllApps = new(Guid.Empty);

    public static ClientAppId New() => new(Guid.NewGuid());
}

/// <summary>A transmission identity.</summary>
public sealed class TransmissionId : Identifier<TransmissionId>
{
    public TransmissionId(Guid value) : base(value) { }

    public TransmissionId(string value) : base(value) { }

    public static TransmissionId New() => new(Guid.NewGuid());
}

/// <summary>A file of the secure file store identity.</summary>
public sealed class SecureFileId : Identifier<SecureFileId>
{
    public SecureFileId(Guid value) : base(value) { }

    public SecureFileId(string value) : base(value) { }

    public static SecureFileId New() => new(Guid.NewGuid());
}

/// <summary>A commodity interface identity.</summary>
public sealed class CommodityInterfaceId : Identifier<CommodityInterfaceId>
{
    public CommodityInterfaceId(Guid value) : base(value) { }

    public CommodityInterfaceId(string value) : base(value) { }

    public static CommodityInterfaceId New() => new(Guid.NewGuid());
}

/// <summary>A commodity event subscription identity.</summary>
public sealed class CommodityEventSubscriptionId : Identifier<CommodityEventSubscriptionId>
{
    public CommodityEventSubscriptionId(Guid value) : base(value) { }

    public CommodityEventSubscriptionId(string value) : base(value) { }

    public static CommodityEventSubscriptionId New() => new(Guid.NewGuid());
}

/// <summary>A configuration profile identity.</summary>
public sealed class ProfileId : Identifier<ProfileId>
{
    public ProfileId(Guid value) : base(value) { }

    public ProfileId(string value) : base(value) { }

    public static ProfileId New() => new(Guid.NewGuid());
}

/// <summary>A collection identity.</summary>
public sealed class CollectionId : Identifier<CollectionId>
{
    public CollectionId(Guid value) : base(value) { }

    public CollectionId(string value) : base(value) { }

    public static CollectionId New() => new(Guid.NewGuid());
}

/// <summary>A collection request identity.</summary>
public sealed class CollectionRequestId : Identifier<CollectionRequestId>
{
    public CollectionRequestId(Guid value) : base(value) { }

    public CollectionRequestId(string value) : base(value) { }

    public static CollectionRequestId New() => new(Guid.NewGuid());
}

/// <summary>An analysis identity.</summary>
public sealed class AnalysisId : Identifier<AnalysisId>
{
    public AnalysisId(Guid value) : base(value) { }

    public AnalysisId(string value) : base(value) { }

    public static AnalysisId New() => new(Guid.NewGuid());
}

/// <summary>An alert identity.</summary>
public sealed class AlertId : Identifier<AlertId>
{
    public AlertId(Guid value) : base(value) { }

    public AlertId(string value) : base(value) { }

    public static AlertId New() => new(Guid.NewGuid());
}

/// <summary>A custom alert request identity.</summary>
public sealed class CustomAlertRequestId : Identifier<CustomAlertRequestId>
{
    public CustomAlertRequestId(Guid value) : base(value) { }

    public CustomAlertRequestId(string value) : base(value) { }

    public static CustomAlertRequestId New() => new(Guid.NewGuid());
}

/// <summary>A datatype subscription identity.</summary>
public sealed class DatatypeSubscriptionId : Identifier<DatatypeSubscriptionId>
{
    public DatatypeSubscriptionId(Guid value) : base(value) { }

    public DatatypeSubscriptionId(string value) : base(value) { }

    public static DatatypeSubscriptionId New() => new(Guid.NewGuid());
}
