namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>Throws for values that are not members of their enum.</summary>
public static class EnumValidator
{
    public static bool IsValid<T>(T value) where T : struct, Enum => Enum.IsDefined(value);

    public static void Validate<T>(T value) where T : struct, Enum
    {
        if (!Enum.IsDefined(value))
        {
            throw new ArgumentOutOfRangeException(nameof(value), value, $"Not a valid {typeof(T).Name}");
        }
    }
}
