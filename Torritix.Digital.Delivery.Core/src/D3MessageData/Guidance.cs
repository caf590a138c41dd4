/*
 * Models a guidance page as a three-level tree: a Guidance with titles, icon, link and license key
 * holds StepGroups, each GuidanceStepGroup holds Steps, and each GuidanceStep holds one line of
 * Text. Every level implements ISerializable by hand and stores its child list as a single value,
 * so serializing a Guidance carries the whole tree. String properties start as the literal "Empty"
 * and lists start empty, except LicenseKey, which starts null. Each level's ToString prints its
 * own fields, and the Guidance one walks every group and step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace Torritix.Digital.Delivery.Core.D3MessageData
{
    [Serializable]
    public class Guidance : ISerializable
    {
        public Guid Id { get; set; } = Guid.Empty;
        public string AppTitle { get; set; } = "Empty";
        public string AppIcon { get; set; } = "Empty";
        public string PageTitle { get; set; } = "Empty";
        public string StepsListTitle { get; set; } = "Empty";
        public string LinkUrl { get; set; } = "Empty";
        /// <summary>
        /// ToString iterates this list and each group's Steps without a null check, so neither may
        /// be null when ToString runs.
        /// </summary>
        public List<GuidanceStepGroup> StepGroups { get; set; } = new List<GuidanceStepGroup>();


        public Guidance() { }

        /// <summary>
        /// Unlike the other strings it has no initializer, so it is null until set, and ToString
        /// prints an empty value for it.
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// Reads back the eight keys GetObjectData writes; keys are matched by name, so the order
        /// of the reads does not matter.
        /// </summary>
        protected Guidance(SerializationInfo info, StreamingContext context)
        {
            this.Id = (Guid)info.GetValue("Id", typeof(Guid));
            this.AppTitle = (string)info.GetValue("AppTitle", typeof(string));
            this.AppIcon = (string)info.GetValue("AppIcon", typeof(string));
            this.PageTitle = (string)info.GetValue("PageTitle", typeof(string));
            this.StepsListTitle = (string)info.GetValue("StepsListTitle", typeof(string));
            this.LinkUrl = (string)info.GetValue("LinkUrl", typeof(string));
            this.LicenseKey = (string)info.GetValue("LicenseKey", typeof(string));
            this.StepGroups = (List<GuidanceStepGroup>)info.GetValue("StepGroups", typeof(List<GuidanceStepGroup>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", this.Id);
            info.AddValue("AppTitle", this.AppTitle);
            info.AddValue("AppIcon", this.AppIcon);
            info.AddValue("PageTitle", this.PageTitle);
            info.AddValue("StepsListTitle", this.StepsListTitle);
            info.AddValue("LinkUrl", this.LinkUrl);
            info.AddValue("LicenseKey", this.LicenseKey);
            info.AddValue("StepGroups", this.StepGroups);
        }

        /// <summary>
        /// Produces a nested listing: the page fields, then "StepGroups : [", then for each group
        /// its Description, a "Steps : [" line, one line per step and a closing "]", and finally a
        /// last "]".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Guidance:");
            sb.AppendLine($"{nameof(Id)}           : {Id}");
            sb.AppendLine($"{nameof(AppIcon)}        : {AppIcon}");
            sb.AppendLine($"{nameof(AppTitle)}         : {AppTitle}");
            sb.AppendLine($"{nameof(PageTitle)}         : {PageTitle}");
            sb.AppendLine($"{nameof(StepsListTitle)}         : {StepsListTitle}");
            sb.AppendLine($"{nameof(LinkUrl)}         : {LinkUrl}");
            sb.AppendLine($"{nameof(LicenseKey)}         : {LicenseKey}");
            
            sb.AppendLine($"StepGroups           : [");
            foreach(var i in StepGroups)
            {
                sb.AppendLine($"{nameof(i.Description)}       : {i.Description}, ");
                sb.AppendLine($"Steps           : [");
                // count is 1-based so that it equals Steps.Count on the last step; with two steps,
                // the first takes the else branch and the second the if branch.
                int count = 1;
                foreach (var j in i.Steps)
                {
                    if (count == i.Steps.Count)
                    {
                        sb.AppendLine($"{j.Text}");
                    }
                    else
                    {
                        // string.Join over a one-element array returns that element unchanged, so
                        // this line prints just the step's Text, the same as the last-step branch.
                        sb.AppendLine($"{string.Join(", ", new string[] { $"{j.Text}" })}");
                    }
                    count++;
                }
                sb.AppendLine($"]");
            }
            sb.AppendLine($"]");

            return sb.ToString();
        }

    }

    /// <summary>
    /// One titled group of steps within a Guidance; serialized as its Description plus its Steps
    /// list under two keys.
    /// </summary>
    [Serializable]
    public class GuidanceStepGroup : ISerializable
    {
        public string Description { get; set; } = "Empty";
        public List<GuidanceStep> Steps { get; set; } = new List<GuidanceStep>();

        public GuidanceStepGroup() { }

        protected GuidanceStepGroup(SerializationInfo info, StreamingContext context)
        {
            this.Description = (string)info.GetValue("Description", typeof(string));
            this.Steps = (List<GuidanceStep>)info.GetValue("Steps", typeof(List<GuidanceStep>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Description", this.Description);
            info.AddValue("Steps", this.Steps);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("GuidanceStepGroup:");
            sb.AppendLine($"{nameof(Description)}           : {Description}");
            sb.AppendLine($"Steps           : [");
            // Starts at 1 so the last step matches Steps.Count and is printed without the trailing
            // comma; for steps A and B the lines are "Text : A, " then "Text : B". An empty list
            // prints only the two bracket lines.
            int count = 1;
            foreach (var j in this.Steps)
            {
                if (count == this.Steps.Count)
                {
                    sb.AppendLine($"{nameof(j.Text)}       : {j.Text}");
                }
                else
                {
                    sb.AppendLine($"{nameof(j.Text)}       : {j.Text}, ");
                }
                count++;
            }
            sb.AppendLine($"]");

            return sb.ToString();

        }
    }

    /// <summary>
    /// Leaf of the guidance tree; holds one step's text, serialized under the single key "Text".
    /// </summary>
    [Serializable]
    public class GuidanceStep : ISerializable
    {
        public string Text { get; set; } = "Empty";
        public GuidanceStep() { }

        protected GuidanceStep(SerializationInfo info, StreamingContext context)
        {
            this.Text = (string)info.GetValue("Text", typeof(string));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Text", this.Text);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("GuidanceStep:");
            sb.AppendLine($"{nameof(Text)}           : {Text}");

            return sb.ToString();

        }
    }
}
