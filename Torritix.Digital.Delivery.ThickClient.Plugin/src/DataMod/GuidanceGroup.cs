/*
 * Turns a description and a list of message-data guidance steps into a bindable group for the
 * view. Each incoming step becomes a DataMod GuidanceStep that carries the same text and an
 * ordinal label "1.", "2.", and so on. The constructor's parameter uses the fully qualified Core
 * step type because the DataMod step type has the same short name. Setters notify through
 * SetProperty, and the string getters turn a null value into an empty string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Torritix.Digital.Delivery.Core.D3MessageData;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.DataMod
{
    /// <summary>
    ///     GuidanceGroup class for the info
    /// </summary>
    public class GuidanceGroup : ObservableRecipient
    {
        /// <summary>
        /// GuidanceGroup Constructor
        /// </summary>
        public GuidanceGroup()
        {}
        /// <summary>
        /// GuidanceGroup Constructor
        /// </summary>
        /// <param name="description"></param>
        /// <param name="mdSteps"></param>
        /// <param name="isbulletCountList"></param>
        public GuidanceGroup(string description, List<Torritix.Digital.Delivery.Core.D3MessageData.GuidanceStep> mdSteps,bool isbulletCountList)
        {
            Description = description;
            // Fills the "{Description}" token in the resource text; the getter has already mapped
            // a null description to an empty string.
            DescriptionNarration = Resource.Resources.GuidanceGroupDescriptionNarratorText.Replace("{Description}", Description);
            var steps = new ObservableCollection<GuidanceStep>();
            // Post-increment numbers the steps in list order, so three steps get "1.", "2." and
            // "3.". The label is passed even when isbulletCountList is false, and GuidanceStep
            // then hides it.
            int bulletnum = 1;
            // A null mdSteps throws here; an empty list gives an empty Steps.
            foreach (Torritix.Digital.Delivery.Core.D3MessageData.GuidanceStep guidanceStep in mdSteps)
            {
                steps.Add( new GuidanceStep(guidanceStep.Text, isbulletCountList, (bulletnum++).ToString() + "."));
            }
            // Steps is assigned only after the collection is fully built, so it raises a single
            // change notification.
            Steps = steps;
        }
        private string _descriptionNarration;

        private ObservableCollection<GuidanceStep> _steps = new();

        private string _description = string.Empty;
        /// <summary>
        /// Gets or sets Description
        /// </summary>
        public string Description
        {
            get
            {
                if (!string.IsNullOrEmpty(_description))
                {
                    return _description;
                }

                return string.Empty;
            }

            set
            {
                
                SetProperty(ref _description, value);
            }
        }

        /// <summary>
        /// Gets or sets DescriptionNarration
        /// </summary>
        public string DescriptionNarration
        {
            get
            {
                if (!string.IsNullOrEmpty(_descriptionNarration))
                {
                    return _descriptionNarration;
                }

                return string.Empty;
            }

            set => SetProperty(ref _descriptionNarration, value);
        }


        /// <summary>
        /// Gets or sets Steps
        /// </summary>
        public ObservableCollection<GuidanceStep> Steps
        {
            get => _steps;
            set => SetProperty(ref _steps, value);
        }
    }
}
