using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core.Helpers;
using Torritix.D3.Core.Models;
using Torritix.D3.Repository;

namespace Torritix.D3.WinSvc.MetadataManager
{
    /// <summary>Gathers the system metadata D3 reports (service tag, OS, language) and keeps it in the client database.</summary>
    [Export(typeof(MetadataManagerBase))]
    public class MetadataManagerBase
    {
        public const string SystemMetadataName = "System";
        readonly IClientDataRepository _repository;
        readonly IServiceTagHelper _serviceTag;
        readonly ILog _log;

        [ImportingConstructor]
        public MetadataManagerBase(IClientDataRepository repository, IServiceTagHelper serviceTag, ILog log)
        {
            _repository = repository;
            _serviceTag = serviceTag;
            _log = log;
        }

        public Task<Metadata> GatherMetadata() => Task.Run(() =>
        {
            var fields = new List<NeonField>
            {
                new NeonField { Name = "OSVersion", Value = Environment.OSVersion.VersionString },
                new NeonField { Name = "Locale", Value = CultureInfo.CurrentCulture.Name }
            };
            try
            {
                fields.Add(new NeonField { Name = "ServiceTag", Value = _serviceTag.GetServiceTag() });
            }
            catch (PlatformNotSupportedException ex)
            {
                _log?.Debug($"MetadataManagerBase - GatherMetadata - no service tag: {ex.Message}");
            }
            return new Metadata { Name = SystemMetadataName, Field = fields, CreateDate = DateTime.UtcNow };
        });

        public void SaveMetadata(Metadata metadata)
        {
            var existing = _repository.WhereIncludes<Metadata>(m => m.Name == metadata.Name, m => m.Field).FirstOrDefault();
            if (existing == null)
            {
                _repository.Insert(metadata);
                return;
            }
            existing.Field ??= new List<NeonField>();
            foreach (var field in metadata.Field)
            {
                var stored = existing.Field.FirstOrDefault(f => f.Name == field.Name);
                if (stored != null)
                    stored.Value = field.Value;
                else
                    _repository.Insert(new NeonField { Name = field.Name, Value = field.Value, MetadataId = existing.Id });
            }
            EntityUpdateHelper.UpdateMetadataEntity(_repository, existing);
        }
    }
}
