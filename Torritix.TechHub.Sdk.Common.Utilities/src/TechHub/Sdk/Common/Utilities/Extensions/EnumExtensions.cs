using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

public static class EnumExtensions
{
    /// <summary>The value, if it is a member of its enum; else throws.</summary>
    public static T Validate<T>(this T value) where T : struct, Enum
    {
        EnumValidator.Validate(value);
        return value;
    }

    public static bool IsValid<T>(this T value) where T : struct, Enum => Enum.IsDefined(value);
}
