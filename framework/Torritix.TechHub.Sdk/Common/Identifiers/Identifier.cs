using System.ComponentModel;
using System.Globalization;

namespace Torritix.TechHub.Sdk.Common.Identifiers;

/// <summary>
/// A value identity over a Guid: equal when of the same kind and value, written in braces form.
/// </summary>
[TypeConverter(typeof(IdentifierConverter))]
public abstract class Identifier<T> : IEquatable<T> where T : Identifier<T>
{
    protected Identifier(Guid value) => Value = value;

    protected Identifier(string value) : this(Guid.Parse(value)) { }

    public Guid Value { get; }

    public bool Equals(T? other) => other is not null && other.GetType() == GetType() && other.Value == Value;

    public override bool Equals(object? obj) => obj is T other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString("B");

    public static bool operator ==(Identifier<T>? left, Identifier<T>? right) => left is null ? right is null : left.Equals(right as T);

    public static bool operator !=(Identifier<T>? left, Identifier<T>? right) => !(left == right);
}

/// <summary>
/// Converts identifiers to and from their string form (JSON, settings).
/// </summary>
public sealed class IdentifierConverter(Type type) : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType) => destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
        => value is string s ? Activator.CreateInstance(type, s) : base.ConvertFrom(context, culture, value);

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
        => destinationType == typeof(string) && value is not null ? value.ToString() : base.ConvertTo(context, culture, value, destinationType);
}
