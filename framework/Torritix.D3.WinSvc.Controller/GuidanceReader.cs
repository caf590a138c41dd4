using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Torritix.D3.Core.Models;
using Torritix.D3.Repository;

namespace Torritix.D3.WinSvc.Controller.CustomDbReaders
{
    public class GuidanceMessageStep
    {
        public string Text { get; set; }
    }

    public class GuidanceMessageStepGroup
    {
        public string Description { get; set; }
        public List<GuidanceMessageStep> Steps { get; set; } = new List<GuidanceMessageStep>();
    }

    /// <summary>An entitlement's guidance as the client database holds it (the SA plugin writes it).</summary>
    public class GuidanceMessage
    {
        public string AppTitle { get; set; }
        public string AppIcon { get; set; }
        public string LinkUrl { get; set; }
        public string PageTitle { get; set; }
        public string StepsListTitle { get; set; }
        public string LicenseKey { get; set; }
        public List<GuidanceMessageStepGroup> StepGroups { get; set; } = new List<GuidanceMessageStepGroup>();
    }

    public interface IGuidanceReader
    {
        GuidanceMessage GetGuidanceForMessageId(Guid messageId);
        string GetGuidanceTargetApplicationForMessageId(Guid messageId);
    }

    [Export(typeof(IGuidanceReader))]
    public class GuidanceReader : IGuidanceReader
    {
        readonly IClientDataRepository _repository;

        [ImportingConstructor]
        public GuidanceReader(IClientDataRepository repository) => _repository = repository;

        public GuidanceMessage GetGuidanceForMessageId(Guid messageId)
        {
            var application = _repository.Where<ClientApplication>(a => a.MessageId == messageId).FirstOrDefault();
            var guidance = _repository.WhereIncludes<ClientApplicationGuidance>(g => g.MessageId == messageId, g => g.ClientApplicationGuidanceStepGroups).FirstOrDefault()
                ?? throw new InvalidOperationException($"No guidance for {messageId}");
            return new GuidanceMessage
            {
                AppTitle = application?.Name,
                AppIcon = application?.IconPath,
                LicenseKey = application?.LicenseKey,
                LinkUrl = guidance.LinkUrl,
                PageTitle = guidance.PageTitle,
                StepsListTitle = guidance.HelpStepsListTitle,
                StepGroups = (guidance.ClientApplicationGuidanceStepGroups ?? new List<ClientApplicationGuidanceStepGroup>()).Select(g => new GuidanceMessageStepGroup
                {
                    Description = g.Description,
                    Steps = _repository.Where<ClientApplicationGuidanceStep>(s => s.ClientApplicationGuidanceStepGroupId == g.Id)
                        .Select(s => new GuidanceMessageStep { Text = s.Text }).ToList()
                }).ToList()
            };
        }

        /// <summary>What opening the guidance starts: its link, else the application's installer.</summary>
        public string GetGuidanceTargetApplicationForMessageId(Guid messageId) =>
            _repository.Where<ClientApplicationGuidance>(g => g.MessageId == messageId).FirstOrDefault()?.LinkUrl
            ?? _repository.Where<ClientApplication>(a => a.MessageId == messageId).FirstOrDefault()?.InstallerName;
    }
}
