using System;
using System.Collections.Concurrent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Instrumentation.CollectionManager;

[DtpPlugin(
	"{a7036587-de7b-46a5-a946-647c1916408d}",
	"Collection Manager Plugin",
	"Handles routing and scheduling collection requests. This lives in the Instrumentation sub-agent and is exposed to UA."
)]
[DtpPublisher]
[PluginRequires(
	Id = "{2f2b6c6b-b306-4a6c-933a-71ac7ae1db30}",
	Version = "3.1.3.8174",
	AllowDynamicResolving = true
	)
]
[PluginRequires(
	Id = "{c073f24f-5935-4be4-a5ad-ae7233b8e554}",
	Version = "3.1.3.8174",
	AllowDynamicResolving = true
	)
]
[PluginRequires(
	Id = "{e61d6670-ae2c-4219-b2e8-d7aca45a8efe}",
	Version = "1.0.0.0",
	AllowDynamicResolving = false
	)
]
[PublishedInterface(typeof(ICollectionManager))]
[DependencyKnownTypes(
		typeof(IDataManager),
		typeof(ISecureFileStorePlugin)
	)]
/// <summary>
/// The CollectionManagerPlugin is responsible for donating services to routing CollectionRequest requests between UA and Collection Sub Agents.
/// </summary>
public sealed partial class CollectionManager : BaseMetadataAggregator<ICollector, Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>,
	ICollectionManager
{

}
