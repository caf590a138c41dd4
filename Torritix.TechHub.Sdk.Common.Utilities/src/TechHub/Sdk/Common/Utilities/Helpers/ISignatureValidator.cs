namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>
/// Validates the signature of a binary before it is loaded; throws when it does not verify.
/// </summary>
public interface ISignatureValidator
{
    void Validate(string path);
}
