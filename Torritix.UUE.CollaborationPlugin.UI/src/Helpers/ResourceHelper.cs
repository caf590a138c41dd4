/*
 * Internal class with no members, excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CollaborationPlugin.UI.Helpers;

[ExcludeFromCodeCoverage]
internal class ResourceHelper
{
}
