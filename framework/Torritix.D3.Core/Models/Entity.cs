using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Torritix.D3.Core
{
    public enum PluginState { Enabled, Disabled }
    public enum PluginTaskState { Enabled, Disabled }
    public enum ErrorType { Job, ContentManagementError, System, Error, Execution, InitializationError, UICommandError, AppDeveloperError, Application, D3Error }
    public enum ErrorSeverity { Error, Major, Fatal, Critical, CRITICAL, MinorOrPopup, Severity1 }
    /// <summary>An entitlement's life: pending, download, install, then the end states; failures come last (callers compare with &gt;=).</summary>
    public enum ClientApplicationStatus
    {
        Unknown, Hidden, NotDownloaded, DownloadPending, DownloadQueued, Ready_For_Download, Started, DownloadStarted, Downloading,
        IN_PROGRESS, DownloadPaused, DownloadComplete, DownloadCompleted, DownloadSuccessful, HashValidated, ReadyToInstall,
        READY_TO_INSTALL, WaitingForOSCritical, WaitingForSystemIdle, WaitingForOSCriticalAndSystemIdle, InstallStarted, Installing,
        InstallPaused, CanRun, AppAvDetected, Quarantine, Installed, InstallSucceeded, AddedToBelvedor, ApplicableUpdateExists,
        NotWarrantied, GuidanceUnavailable, Removed, Failed, DownloadFailed, HashFailedValidation, InvalidInstaller, InstallFailed,
        FAILED_TO_START, FAILED_TO_INSTALL, NoCredentials, MissingAdapter, ConflictingAdapter, AdapterFailure
    }
    public enum ClientApplicationAutoDownloadStatus { Unknown, Pending, Installed, InstallFailed }
    public enum DownloadStatus { NotStarted, Started, Downloading, InProgress, Paused, Cancelled, Completed, Done, Error, AuthError, Failure }
    public enum InstallStatus
    {
        None, NotStarted, Queued, Downloaded, ReadyToInstall, InProgress, InstallInProgress, InstallPaused, Updating, RebootRequired,
        RebootSuccess, RebootFailure, Completed, InstallComplete, Installed, InstallInterrupted, InstallFailed, Error
    }
    public enum HashAlgorithm { SHA256 }
}

namespace Torritix.D3.Core.Models
{
    /// <summary>A row of the D3 client database: Id is its key, the dates and flag its bookkeeping.</summary>
    public abstract class Entity
    {
        public long Id { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public DateTime? DeleteDate { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class Application : Entity
    {
        public string Version { get; set; }
        public DateTime? InstallDate { get; set; }
        public int UILauncherCount { get; set; }
        public string Name { get; set; }
        public long? ClientConfigurationId { get; set; }
        public ClientConfiguration ClientConfiguration { get; set; }
    }

    public class ClientConfiguration : Entity
    {
        public DateTime? FirstRunDate { get; set; }
        public bool IsDeviceRegistered { get; set; }
        public string SharedSecret { get; set; }
        public int DataCenterId { get; set; }
        public string ClientId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Message : Entity
    {
        public Guid EnvelopeId { get; set; }
        public Guid MessageId { get; set; }
        public ServerMessageStatus MessageStatus { get; set; }
        public string MessageName { get; set; }
        public DateTime? MessageStartDate { get; set; }
        public int MessagePriority { get; set; }
        public DateTime? ViewedOnDate { get; set; }
        public MessageTemplate MessageTemplate { get; set; }
        public DateTime? EnvelopeStartDate { get; set; }
        public DateTime? EnvelopeExpireDate { get; set; }
        [ForeignKey(nameof(MetaDataRuleModel.EnvelopeRefId))]
        public List<MetaDataRuleModel> EnvelopeRules { get; set; }
        [ForeignKey(nameof(MetaDataRuleModel.MessageRefId))]
        public List<MetaDataRuleModel> MessageRules { get; set; }
        [ForeignKey(nameof(ManifestItem.MessageRefId))]
        public List<ManifestItem> ManifestItems { get; set; }
        [ForeignKey(nameof(NeonField.MessageRefId))]
        public List<NeonField> Properties { get; set; }
    }

    public class MetaDataRuleModel : Entity
    {
        public long? EnvelopeRefId { get; set; }
        public long? MessageRefId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ManifestItem : Entity
    {
        public long? MessageRefId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public bool IsDownloaded { get; set; }
        public string LocalLocation { get; set; }
        public bool IsManual { get; set; }
    }

    public class NeonField : Entity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public long? MessageRefId { get; set; }
        public long? MetadataId { get; set; }
        public long? PluginTaskConfigurationId { get; set; }
    }

    public class Metadata : Entity
    {
        public string Name { get; set; }
        [ForeignKey(nameof(NeonField.MetadataId))]
        public List<NeonField> Field { get; set; }
    }

    public class Plugin : Entity
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public int BuildVersion { get; set; }
        public PluginState PluginState { get; set; }
        public DateTime? InstallDate { get; set; }
        public bool CanBeDisabled { get; set; }
        public string SupportedTemplates { get; set; }
        public string UiTemplate { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        [ForeignKey(nameof(PluginTask.PluginTaskRefId))]
        public List<PluginTask> Tasks { get; set; }
    }

    public class PluginTask : Entity
    {
        public string Name { get; set; }
        public long? PluginTaskRefId { get; set; }
        public bool IsUiTask { get; set; }
        public PluginTaskState State { get; set; }
        public DateTime? LastRunTime { get; set; }
        public long? ConfigurationId { get; set; }
        public PluginTaskConfiguration Configuration { get; set; }
    }

    public class PluginTaskConfiguration : Entity
    {
        public MessageTemplate? MessageTemplate { get; set; }
        public int? UiTemplate { get; set; }
        public double ExecutingInterval { get; set; }
        public double? MinimumMessageSyncInterval { get; set; }
        [ForeignKey(nameof(NeonField.PluginTaskConfigurationId))]
        public List<NeonField> PluginTaskConfigurationMetadata { get; set; }
    }

    public class Error : Entity
    {
        public ErrorType Type { get; set; }
        public ErrorSeverity Severity { get; set; }
        public string Source { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string Exception { get; set; }
    }

    public class Notification : Entity
    {
        public Guid MessageId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string AppTitle { get; set; }
        public string Icon { get; set; }
        public DateTime? DisplayedOn { get; set; }
        public DateTime? NextDisplayTime { get; set; }
    }

    public class ClientApplication : Entity
    {
        public string LicenseKey { get; set; }
        public string Name { get; set; }
        public Guid MessageId { get; set; }
        public string InstallVersion { get; set; }
        public string PendingVersion { get; set; }
        public ClientApplicationStatus ApplicationStatus { get; set; }
        public ClientApplicationAutoDownloadStatus AutoDownloadStatus { get; set; }
        public DateTime? InstallDate { get; set; }
        public string SilentCommandArgs { get; set; }
        public string InteractiveCommandArgs { get; set; }
        public string DownloadFileName { get; set; }
        public string DownloadFileUrl { get; set; }
        public string LocalLocation { get; set; }
        public string Hash { get; set; }
        public string IconPath { get; set; }
        public string InstallerName { get; set; }
        public bool IsSilentInstall { get; set; }
        public bool IsRebootNeeded { get; set; }
        public bool IsInError { get; set; }
        public string CustomScript { get; set; }
        public string RegistryKey { get; set; }
    }

    public class ClientApplicationGuidance : Entity
    {
        public Guid MessageId { get; set; }
        public string PageTitle { get; set; }
        public string HelpStepsListTitle { get; set; }
        public string LinkUrl { get; set; }
        [ForeignKey(nameof(ClientApplicationGuidanceStepGroup.ClientApplicationGuidanceId))]
        public List<ClientApplicationGuidanceStepGroup> ClientApplicationGuidanceStepGroups { get; set; }
    }

    public class ClientApplicationGuidanceStepGroup : Entity
    {
        public long? ClientApplicationGuidanceId { get; set; }
        public string Description { get; set; }
        [ForeignKey(nameof(ClientApplicationGuidanceStep.ClientApplicationGuidanceStepGroupId))]
        public List<ClientApplicationGuidanceStep> ClientApplicationGuidanceSteps { get; set; }
    }

    public class ClientApplicationGuidanceStep : Entity
    {
        public long? ClientApplicationGuidanceStepGroupId { get; set; }
        public string Text { get; set; }
    }

    public enum ServerMessageStatus { Unknown, MessageReceived, MessageContentProcessed, COMPLETE }
    public enum MessageTemplate { None, EntitlementMsg }
}
