using System.ComponentModel;

namespace Torritix.TechHub.Sdk.Common.Identifiers;

/// <summary>
/// Names one item of a datatype (a CPU socket, a battery...); the parameterless form means all items.
/// </summary>
[TypeConverter(typeof(IdentifierConverter))]
public sealed class ItemId : IEquatable<ItemId>
{
    private const string AllValue = "*";

    public static readonly ItemId All = new();

    public ItemId() : this(AllValue) { }

    public ItemId(string value) => Value = string.IsNullOrEmpty(value) ? AllValue : value;

    public string Value { get; }

    public bool IsAll => Value == AllValue;

    public bool IsSpecific => !IsAll;

    public bool Equals(ItemId? other) => other is not null && string.Equals(other.Value, Value, StringComparison.Ordinal);

    public override bool Equals(object? obj) => obj is ItemId other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value;

    public static bool operator ==(ItemId? left, ItemId? right) => left is null ? right is null : left.Equals(right);

    public static bool operator !=(ItemId? left, ItemId? right) => !(left == right);
}
