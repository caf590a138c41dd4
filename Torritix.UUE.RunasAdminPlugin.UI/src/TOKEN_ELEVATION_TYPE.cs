namespace Torritix.UUE.RunasAdminPlugin.UI;

/// <summary>
/// The elevation type of an access token (TokenElevationType of GetTokenInformation).
/// </summary>
internal enum TOKEN_ELEVATION_TYPE
{
    TokenElevationTypeDefault = 1,
    TokenElevationTypeFull,
    TokenElevationTypeLimited,
}
