/*
 * Holds compile-time name and folder constants; the folder path is backslash-separated and ends
 * with a separator.
 */
namespace Torritix.Client.Framework.Plugin.Update.Contract
{
    public class ApplicationLevelConstants
    {
        public const string CompanyName = "Torritix";
        public const string ProgramName = "RalveZa";
        public const string AppConfigFolder = @"Torritix.UserMode\RalveZa\Components\AppConfig\";
    }
}
