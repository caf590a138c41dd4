/*
 * Plain data classes for the guidance payload: a list of guidance instances, each with display
 * text, links and step groups, where each group holds ordered step strings. RepositoryUpdate turns
 * each instance into database records.
 */
namespace Torritix.D3.WinSvc.Plugins.SAPlugin.GuidanceAPI
{
    public class GuidanceJson
    {
        public string sku { get; set; }
        public string entitlementId { get; set; }
        public string name { get; set; }
        public string icon { get; set; }
        public string goToUrl { get; set; }
        public string header { get; set; }
        public string subHeader { get; set; }
        public StepGroupJson[] stepGroups { get; set; }
    }

    public class StepGroupJson
    {
        public string title { get; set; }
        public string[] steps { get; set; }
    }

    public class GuidanceListJson
    {
        public GuidanceJson[] guidanceInstances { get; set; }
    }
}
