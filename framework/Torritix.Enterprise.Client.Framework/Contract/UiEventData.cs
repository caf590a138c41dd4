using System;

namespace Torritix.Enterprise.Client.Framework.Contract.Monitor
{
    /// <summary>
    /// A UI event the console's pages push to the monitor: what was acted on, how, how often and when first and last.
    /// </summary>
    public partial class UiEventData
    {
        public string ClickOn { get; set; }

        public UiEventAction Event { get; set; }

        public int Count { get; set; }

        public DateTime FirstTime { get; set; }

        public DateTime LastTime { get; set; }
    }

    public enum UiEventAction
    {
        Click,
        Clicked,
        OnClick,
        SimpleClick,
        View,
        BLOCK,
    }
}
