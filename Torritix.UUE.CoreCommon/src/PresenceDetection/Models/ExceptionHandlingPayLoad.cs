/*
 * Carries one error message as a payload, held in a public field that stays writable.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.PresenceDetection.Models;

[ExcludeFromCodeCoverage]
public class ExceptionHandlingPayload
{
    public string ErrorMessage;

    public ExceptionHandlingPayload(string errorMessage)
    {
        ErrorMessage = errorMessage;
    }
}
