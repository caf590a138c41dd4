using Google.Protobuf;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Sdk.BaseClientSdk;

/// <summary>A collected datatype item as a client receives it.</summary>
public class StampedCollectionDatatypeItem : StampedDatatypeItem
{
    public StampedCollectionDatatypeItem(IDatatypeItem item, Type datatypeType) : base(item, datatypeType) { }
}

/// <summary>A typed collected datatype item as a client receives it.</summary>
public class StampedCollectionDatatypeItem<T> : StampedDatatypeItem<T> where T : class, IMessage<T>, new()
{
    public StampedCollectionDatatypeItem(IDatatypeItem item) : base(item) { }

    public StampedCollectionDatatypeItem(T value, DateTimeOffset timestamp, ItemId itemId) : base(value, timestamp, itemId) { }
}

/// <summary>An analysis datatype item as a client receives it.</summary>
public class StampedAnalysisDatatypeItem : StampedDatatypeItem
{
    public StampedAnalysisDatatypeItem(IDatatypeItem item, Type datatypeType) : base(item, datatypeType) { }
}

/// <summary>A typed analysis datatype item as a client receives it.</summary>
public class StampedAnalysisDatatypeItem<T> : StampedDatatypeItem<T> where T : class, IMessage<T>, new()
{
    public StampedAnalysisDatatypeItem(IDatatypeItem item) : base(item) { }
}

/// <summary>An alert datatype item as a client receives it, with the parameters the alert was raised with.</summary>
public class StampedAlertDatatypeItem : StampedDatatypeItem
{
    public StampedAlertDatatypeItem(IDatatypeItem item, IAlertParameters parameters, Type datatypeType)
        : base(item, datatypeType) => Parameters = parameters;

    public IAlertParameters Parameters { get; }
}

/// <summary>A typed alert datatype item as a client receives it, with its typed parameters.</summary>
public class StampedAlertDatatypeItem<T, TParam> : StampedDatatypeItem<T>
    where T : class, IMessage<T>, new()
    where TParam : IAlertParameters
{
    public StampedAlertDatatypeItem(IDatatypeItem item, TParam parameters) : base(item) => Parameters = parameters;

    public TParam Parameters { get; }
}
