/*
 * Holds the controller identification record as a protobuf message, with numeric, string,
 * byte-string, nested-message and repeated power-state fields, each tied to a fixed field-number
 * constant. The static Parser and Descriptor connect the class to the Google.Protobuf runtime, and
 * the descriptor is the first message type of ControllerDataReflection. The copy constructor, and
 * Clone through it, gives a deep copy: plain values and immutable strings and ByteStrings are
 * shared, while nested messages, the power-state list and unrecognised wire fields are cloned.
 * String and ByteString setters reject null, while nested-message setters accept null to mean the
 * field is absent.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Torritix.Serdes.Nvme {

  #region Messages
  public sealed partial class IdentifyControllerData : pb::IMessage<IdentifyControllerData>, pb::IBufferMessage {
    /// <summary>
    /// Keeps fields read from the wire whose numbers this class doesn't declare, so they aren't
    /// lost when the message is copied. It stays null until something assigns it; the copy
    /// constructor carries it over with UnknownFieldSet.Clone.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// Returns the shared parser held in _parser, which has no setter, so every caller gets the
    /// same instance. DebuggerNonUserCode makes the debugger step over this and the other members
    /// that carry it.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<IdentifyControllerData> Parser { get { return _parser; } }

    /// <summary>
    /// Looks the descriptor up on each call through the file descriptor that
    /// ControllerDataReflection exposes. Index 0 binds this class to the first message type in that
    /// file, so reordering the messages in the schema would point this property at a different
    /// message.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The index is fixed; if the message moves to another position in the schema, this lookup
      // returns the wrong descriptor without any error.
      get { return global::Torritix.Serdes.Nvme.ControllerDataReflection.Descriptor.MessageTypes[0]; }
    }

    /// <summary>
    /// Explicit implementation of the runtime interface member, which forwards to the static
    /// property so code working through IMessage and code using the class directly see the same
    /// descriptor.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// Leaves every field at its declared default: zero for numbers, "" for strings,
    /// ByteString.Empty for byte fields, null for nested messages and an empty power-state list.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public IdentifyControllerData() {
    }

    /// <summary>
    /// Deep copy constructor that Clone relies on. After it runs, changing a nested message, the
    /// power-state list or the unknown fields of either object doesn't affect the other.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public IdentifyControllerData(IdentifyControllerData other) : this() {
      // Value-type fields such as ints, uints and ulongs are copied by assignment, which already
      // gives an independent value.
      pciVendorId_ = other.pciVendorId_;
      pciSubsystemVendorId_ = other.pciSubsystemVendorId_;
      // Strings are immutable, so sharing the same reference between source and copy can't let a
      // change to one show up in the other.
      serialNumber_ = other.serialNumber_;
      modelNumber_ = other.modelNumber_;
      firmwareRevision_ = other.firmwareRevision_;
      recommendedArbitrationBurst_ = other.recommendedArbitrationBurst_;
      ieeeOuiIdentifier_ = other.ieeeOuiIdentifier_;
      // Nested messages are mutable, so each one is cloned when present; a null in the source
      // stays null in the copy, so an absent field remains absent. For example, if other has
      // Version set and this pattern is followed, the copy gets its own Version object, and
      // changing a value inside it leaves other unchanged.
      controllerMultiPathIoAndNamespaceSharingCap_ = other.controllerMultiPathIoAndNamespaceSharingCap_ != null ? other.controllerMultiPathIoAndNamespaceSharingCap_.Clone() : null;
      maxDataTransferSize_ = other.maxDataTransferSize_;
      controllerId_ = other.controllerId_;
      version_ = other.version_ != null ? other.version_.Clone() : null;
      rtd3ResumeLatency_ = other.rtd3ResumeLatency_;
      rtd3EntryLatency_ = other.rtd3EntryLatency_;
      optionalAsynchronousEventsSupported_ = other.optionalAsynchronousEventsSupported_ != null ? other.optionalAsynchronousEventsSupported_.Clone() : null;
      controllerAttributes_ = other.controllerAttributes_ != null ? other.controllerAttributes_.Clone() : null;
      readRecoveryLevelsSupported_ = other.readRecoveryLevelsSupported_ != null ? other.readRecoveryLevelsSupported_.Clone() : null;
      controllerType_ = other.controllerType_;
      // ByteString is immutable, so sharing the reference is enough for independence, the same as
      // for strings.
      fruGloballyUniqueIdentifier_ = other.fruGloballyUniqueIdentifier_;
      commandRetryDelayTime1_ = other.commandRetryDelayTime1_;
      commandRetryDelayTime2_ = other.commandRetryDelayTime2_;
      commandRetryDelayTime3_ = other.commandRetryDelayTime3_;
      optionalAdminCommandSupport_ = other.optionalAdminCommandSupport_ != null ? other.optionalAdminCommandSupport_.Clone() : null;
      abortCommandLimit_ = other.abortCommandLimit_;
      asynchronousEventRequestLimit_ = other.asynchronousEventRequestLimit_;
      firmwareUpdates_ = other.firmwareUpdates_ != null ? other.firmwareUpdates_.Clone() : null;
      logPageAttributes_ = other.logPageAttributes_ != null ? other.logPageAttributes_.Clone() : null;
      errorLogPageEntries_ = other.errorLogPageEntries_;
      numberOfPowerStatesSupport_ = other.numberOfPowerStatesSupport_;
      adminVendorSpecificCommandCfg_ = other.adminVendorSpecificCommandCfg_ != null ? other.adminVendorSpecificCommandCfg_.Clone() : null;
      autoPowerStateTransitionAttributes_ = other.autoPowerStateTransitionAttributes_ != null ? other.autoPowerStateTransitionAttributes_.Clone() : null;
      warningCompositeTemperatureThreshold_ = other.warningCompositeTemperatureThreshold_;
      criticalCompositeTemperatureThreshold_ = other.criticalCompositeTemperatureThreshold_;
      maxTimeForFirmwareActivation_ = other.maxTimeForFirmwareActivation_;
      hostMemoryBufferPreferredSize_ = other.hostMemoryBufferPreferredSize_;
      hostMemoryBufferMinSize_ = other.hostMemoryBufferMinSize_;
      totalNvmCapacity_ = other.totalNvmCapacity_;
      unallocatedNvmCapacity_ = other.unallocatedNvmCapacity_;
      replayProtectedMemoryBlockSupport_ = other.replayProtectedMemoryBlockSupport_ != null ? other.replayProtectedMemoryBlockSupport_.Clone() : null;
      extendedDeviceSelfTestTime_ = other.extendedDeviceSelfTestTime_;
      deviceSelfTestOptions_ = other.deviceSelfTestOptions_ != null ? other.deviceSelfTestOptions_.Clone() : null;
      firmwareUpdateGranularity_ = other.firmwareUpdateGranularity_;
      keepAliveSupport_ = other.keepAliveSupport_;
      hostControlledThermalMgmtAttributes_ = other.hostControlledThermalMgmtAttributes_ != null ? other.hostControlledThermalMgmtAttributes_.Clone() : null;
      minThermalMgmtTemperature_ = other.minThermalMgmtTemperature_;
      maxThermalMgmtTemperature_ = other.maxThermalMgmtTemperature_;
      sanitizeCap_ = other.sanitizeCap_ != null ? other.sanitizeCap_.Clone() : null;
      hostMemoryBufferMinDescriptorEntrySize_ = other.hostMemoryBufferMinDescriptorEntrySize_;
      hostMemoryMaxDescriptorsEntries_ = other.hostMemoryMaxDescriptorsEntries_;
      nvmSetIdentifierMax_ = other.nvmSetIdentifierMax_;
      enduranceGroupIdentifierMax_ = other.enduranceGroupIdentifierMax_;
      anaTransitionTime_ = other.anaTransitionTime_;
      asymmetricNamespaceAccessCap_ = other.asymmetricNamespaceAccessCap_ != null ? other.asymmetricNamespaceAccessCap_.Clone() : null;
      anaGroupIdentifierMax_ = other.anaGroupIdentifierMax_;
      numberOfAnaGroupIdentifiers_ = other.numberOfAnaGroupIdentifiers_;
      persistentEventLogSize_ = other.persistentEventLogSize_;
      submissionQueueEntrySize_ = other.submissionQueueEntrySize_ != null ? other.submissionQueueEntrySize_.Clone() : null;
      completionQueueEntrySize_ = other.completionQueueEntrySize_ != null ? other.completionQueueEntrySize_.Clone() : null;
      maxOutstandingCommands_ = other.maxOutstandingCommands_;
      numberOfNamespaces_ = other.numberOfNamespaces_;
      optionalNvmCommandSupport_ = other.optionalNvmCommandSupport_ != null ? other.optionalNvmCommandSupport_.Clone() : null;
      fusedOperationSupport_ = other.fusedOperationSupport_ != null ? other.fusedOperationSupport_.Clone() : null;
      formatNvmAttributes_ = other.formatNvmAttributes_ != null ? other.formatNvmAttributes_.Clone() : null;
      volatileWriteCache_ = other.volatileWriteCache_ != null ? other.volatileWriteCache_.Clone() : null;
      atomicWriteUnitNormal_ = other.atomicWriteUnitNormal_;
      atomicWriteUnitPowerFail_ = other.atomicWriteUnitPowerFail_;
      nvmVendorSpecificCommandCfg_ = other.nvmVendorSpecificCommandCfg_ != null ? other.nvmVendorSpecificCommandCfg_.Clone() : null;
      namespaceWriteProtectionCap_ = other.namespaceWriteProtectionCap_ != null ? other.namespaceWriteProtectionCap_.Clone() : null;
      atomicCompareAndWriteUnit_ = other.atomicCompareAndWriteUnit_;
      sglSupport_ = other.sglSupport_ != null ? other.sglSupport_.Clone() : null;
      maxNumberOfAllowedNamespaces_ = other.maxNumberOfAllowedNamespaces_;
      nvmSubsystemNvmeQualifiedName_ = other.nvmSubsystemNvmeQualifiedName_;
      // No null check is needed here because powerStateDesc_ is readonly and set to an empty list
      // when it is declared, so it is never null in any instance. Cloning the list means adding or
      // removing entries in the copy doesn't change the source's list.
      powerStateDesc_ = other.powerStateDesc_.Clone();
      vendorSpecificInfo_ = other.vendorSpecificInfo_ != null ? other.vendorSpecificInfo_.Clone() : null;
      // Copies the fields the parser didn't recognise, so a round trip through Clone keeps data
      // from newer schemas.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Returns a new, independent instance built by the copy constructor, so callers can change the
    /// result without touching this object.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public IdentifyControllerData Clone() {
      return new IdentifyControllerData(this);
    }

    /// <summary>
    /// Each FieldNumber constant is the tag that identifies its field in the protobuf wire format.
    /// Changing one would make this class misread data encoded with the old number.
    /// </summary>
    public const int PciVendorIdFieldNumber = 1;
    /// <summary>
    /// Defaults to 0, the proto3 default for int fields.
    /// </summary>
    private int pciVendorId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int PciVendorId {
      get { return pciVendorId_; }
      // The setter stores any int as it is, including negative values; no range check is done
      // here.
      set {
        pciVendorId_ = value;
      }
    }

    public const int PciSubsystemVendorIdFieldNumber = 2;
    private int pciSubsystemVendorId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int PciSubsystemVendorId {
      get { return pciSubsystemVendorId_; }
      set {
        pciSubsystemVendorId_ = value;
      }
    }

    /// <summary>
    /// Field numbers only have to be unique and stay fixed; strings default to "" rather than null,
    /// so readers can use them without a null check.
    /// </summary>
    public const int SerialNumberFieldNumber = 3;
    private string serialNumber_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SerialNumber {
      get { return serialNumber_; }
      set {
        // CheckNotNull throws ArgumentNullException for null, which keeps the rule that this field
        // is never null; to clear it, assign "" instead.
        serialNumber_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int ModelNumberFieldNumber = 4;
    private string modelNumber_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ModelNumber {
      get { return modelNumber_; }
      set {
        // Same rule as SerialNumber: null is rejected, and an empty string is the cleared value.
        modelNumber_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int FirmwareRevisionFieldNumber = 5;
    private string firmwareRevision_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string FirmwareRevision {
      get { return firmwareRevision_; }
      set {
        // Same non-null rule as the other string properties.
        firmwareRevision_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int RecommendedArbitrationBurstFieldNumber = 6;
    private int recommendedArbitrationBurst_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int RecommendedArbitrationBurst {
      get { return recommendedArbitrationBurst_; }
      set {
        recommendedArbitrationBurst_ = value;
      }
    }

    public const int IeeeOuiIdentifierFieldNumber = 7;
    private int ieeeOuiIdentifier_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int IeeeOuiIdentifier {
      get { return ieeeOuiIdentifier_; }
      set {
        ieeeOuiIdentifier_ = value;
      }
    }

    /// <summary>
    /// A nested-message field: null means absent, and that is also the default.
    /// </summary>
    public const int ControllerMultiPathIoAndNamespaceSharingCapFieldNumber = 8;
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.ControllerMultiPathIoAndNamespaceSharingCap controllerMultiPathIoAndNamespaceSharingCap_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.ControllerMultiPathIoAndNamespaceSharingCap ControllerMultiPathIoAndNamespaceSharingCap {
      get { return controllerMultiPathIoAndNamespaceSharingCap_; }
      // Unlike the string setters, this accepts null with no check and stores the reference as
      // given. The object is shared with the caller until a Clone, so later changes the caller
      // makes to it show through this message.
      set {
        controllerMultiPathIoAndNamespaceSharingCap_ = value;
      }
    }

    public const int MaxDataTransferSizeFieldNumber = 9;
    private int maxDataTransferSize_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int MaxDataTransferSize {
      get { return maxDataTransferSize_; }
      set {
        maxDataTransferSize_ = value;
      }
    }

    public const int ControllerIdFieldNumber = 10;
    private int controllerId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int ControllerId {
      get { return controllerId_; }
      set {
        controllerId_ = value;
      }
    }

    public const int VersionFieldNumber = 11;
    /// <summary>
    /// Nested Version message, null until assigned; the copy constructor clones it when set.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.Version version_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.Version Version {
      get { return version_; }
      set {
        // Stores the caller's instance directly, so the message and the caller share it.
        version_ = value;
      }
    }

    public const int Rtd3ResumeLatencyFieldNumber = 12;
    /// <summary>
    /// Unsigned, so negative values can't be stored. The default is 0.
    /// </summary>
    private uint rtd3ResumeLatency_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint Rtd3ResumeLatency {
      get { return rtd3ResumeLatency_; }
      set {
        rtd3ResumeLatency_ = value;
      }
    }

    public const int Rtd3EntryLatencyFieldNumber = 13;
    private uint rtd3EntryLatency_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint Rtd3EntryLatency {
      get { return rtd3EntryLatency_; }
      set {
        rtd3EntryLatency_ = value;
      }
    }

    public const int OptionalAsynchronousEventsSupportedFieldNumber = 14;
    /// <summary>
    /// Nested message; null means absent, and the copy constructor clones it only when non-null.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.OptionalAsynchronousEventsSupported optionalAsynchronousEventsSupported_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.OptionalAsynchronousEventsSupported OptionalAsynchronousEventsSupported {
      get { return optionalAsynchronousEventsSupported_; }
      set {
        optionalAsynchronousEventsSupported_ = value;
      }
    }

    public const int ControllerAttributesFieldNumber = 15;
    /// <summary>
    /// Nested attributes message held by reference; null until assigned.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.ControllerAttributes controllerAttributes_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.ControllerAttributes ControllerAttributes {
      get { return controllerAttributes_; }
      set {
        controllerAttributes_ = value;
      }
    }

    public const int ReadRecoveryLevelsSupportedFieldNumber = 16;
    /// <summary>
    /// Nested message, null by default, cloned by the copy constructor when present.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.ReadRecoveryLevelsSupported readRecoveryLevelsSupported_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.ReadRecoveryLevelsSupported ReadRecoveryLevelsSupported {
      get { return readRecoveryLevelsSupported_; }
      set {
        readRecoveryLevelsSupported_ = value;
      }
    }

    /// <summary>
    /// Field numbers don't have to be contiguous. This field's tag of 20 follows 16 above, and each
    /// tag just has to stay fixed.
    /// </summary>
    public const int ControllerTypeFieldNumber = 20;
    private int controllerType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int ControllerType {
      get { return controllerType_; }
      set {
        controllerType_ = value;
      }
    }

    public const int FruGloballyUniqueIdentifierFieldNumber = 21;
    /// <summary>
    /// Byte fields start as ByteString.Empty rather than null, so Length and similar calls work on
    /// a new instance.
    /// </summary>
    private pb::ByteString fruGloballyUniqueIdentifier_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pb::ByteString FruGloballyUniqueIdentifier {
      get { return fruGloballyUniqueIdentifier_; }
      set {
        // Rejects null the same way the string setters do; assign ByteString.Empty to clear the
        // field.
        fruGloballyUniqueIdentifier_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int CommandRetryDelayTime1FieldNumber = 22;
    /// <summary>
    /// Plain int with a default of 0; the three retry-delay fields are independent and nothing here
    /// relates their values.
    /// </summary>
    private int commandRetryDelayTime1_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CommandRetryDelayTime1 {
      get { return commandRetryDelayTime1_; }
      set {
        commandRetryDelayTime1_ = value;
      }
    }

    public const int CommandRetryDelayTime2FieldNumber = 23;
    private int commandRetryDelayTime2_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CommandRetryDelayTime2 {
      get { return commandRetryDelayTime2_; }
      set {
        commandRetryDelayTime2_ = value;
      }
    }

    public const int CommandRetryDelayTime3FieldNumber = 24;
    /// <summary>
    /// Third retry-delay value; like the other two, it is stored without validation.
    /// </summary>
    private int commandRetryDelayTime3_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CommandRetryDelayTime3 {
      get { return commandRetryDelayTime3_; }
      set {
        commandRetryDelayTime3_ = value;
      }
    }

    /// <summary>
    /// The tag jumps to 147 here; as with every field, the number has to stay as it is for encoded
    /// data to decode into the right property.
    /// </summary>
    public const int OptionalAdminCommandSupportFieldNumber = 147;
    /// <summary>
    /// Nested message, null until set; it is cloned in the copy constructor.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.OptionalAdminCommandSupport optionalAdminCommandSupport_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.OptionalAdminCommandSupport OptionalAdminCommandSupport {
      get { return optionalAdminCommandSupport_; }
      set {
        optionalAdminCommandSupport_ = value;
      }
    }

    public const int AbortCommandLimitFieldNumber = 148;
    /// <summary>
    /// Int with a default of 0, stored without a range check.
    /// </summary>
    private int abortCommandLimit_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int AbortCommandLimit {
      get { return abortCommandLimit_; }
      set {
        abortCommandLimit_ = value;
      }
    }

    public const int AsynchronousEventRequestLimitFieldNumber = 149;
    private int asynchronousEventRequestLimit_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int AsynchronousEventRequestLimit {
      get { return asynchronousEventRequestLimit_; }
      set {
        asynchronousEventRequestLimit_ = value;
      }
    }

    public const int FirmwareUpdatesFieldNumber = 150;
    /// <summary>
    /// Nested message, null when absent.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.FirmwareUpdates firmwareUpdates_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.FirmwareUpdates FirmwareUpdates {
      get { return firmwareUpdates_; }
      set {
        firmwareUpdates_ = value;
      }
    }

    public const int LogPageAttributesFieldNumber = 151;
    /// <summary>
    /// Nested message held by reference and cloned on copy when present.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.LogPageAttributes logPageAttributes_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.LogPageAttributes LogPageAttributes {
      get { return logPageAttributes_; }
      set {
        logPageAttributes_ = value;
      }
    }

    public const int ErrorLogPageEntriesFieldNumber = 152;
    /// <summary>
    /// Int with a default of 0; the setter accepts any value.
    /// </summary>
    private int errorLogPageEntries_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int ErrorLogPageEntries {
      get { return errorLogPageEntries_; }
      set {
        errorLogPageEntries_ = value;
      }
    }

    public const int NumberOfPowerStatesSupportFieldNumber = 153;
    private int numberOfPowerStatesSupport_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int NumberOfPowerStatesSupport {
      get { return numberOfPowerStatesSupport_; }
      set {
        numberOfPowerStatesSupport_ = value;
      }
    }

    public const int AdminVendorSpecificCommandCfgFieldNumber = 154;
    /// <summary>
    /// Nested configuration message, null by default.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.AdminVendorSpecificCommandCfg adminVendorSpecificCommandCfg_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.AdminVendorSpecificCommandCfg AdminVendorSpecificCommandCfg {
      get { return adminVendorSpecificCommandCfg_; }
      set {
        adminVendorSpecificCommandCfg_ = value;
      }
    }

    public const int AutoPowerStateTransitionAttributesFieldNumber = 155;
    /// <summary>
    /// Nested message; null means absent.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.AutoPowerStateTransitionAttributes autoPowerStateTransitionAttributes_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.AutoPowerStateTransitionAttributes AutoPowerStateTransitionAttributes {
      get { return autoPowerStateTransitionAttributes_; }
      set {
        autoPowerStateTransitionAttributes_ = value;
      }
    }

    /// <summary>
    /// The setter doesn't compare this with CriticalCompositeTemperatureThreshold, so any ordering
    /// between the two thresholds is left to callers.
    /// </summary>
    public const int WarningCompositeTemperatureThresholdFieldNumber = 156;
    private int warningCompositeTemperatureThreshold_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int WarningCompositeTemperatureThreshold {
      get { return warningCompositeTemperatureThreshold_; }
      set {
        warningCompositeTemperatureThreshold_ = value;
      }
    }

    public const int CriticalCompositeTemperatureThresholdFieldNumber = 157;
    /// <summary>
    /// Stored independently of the warning threshold, with no check between them.
    /// </summary>
    private int criticalCompositeTemperatureThreshold_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CriticalCompositeTemperatureThreshold {
      get { return criticalCompositeTemperatureThreshold_; }
      set {
        criticalCompositeTemperatureThreshold_ = value;
      }
    }

    public const int MaxTimeForFirmwareActivationFieldNumber = 158;
    /// <summary>
    /// Int with a default of 0.
    /// </summary>
    private int maxTimeForFirmwareActivation_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int MaxTimeForFirmwareActivation {
      get { return maxTimeForFirmwareActivation_; }
      set {
        maxTimeForFirmwareActivation_ = value;
      }
    }

    public const int HostMemoryBufferPreferredSizeFieldNumber = 159;
    /// <summary>
    /// Unsigned 32-bit value with a default of 0; the setter can't store a negative number.
    /// </summary>
    private uint hostMemoryBufferPreferredSize_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint HostMemoryBufferPreferredSize {
      get { return hostMemoryBufferPreferredSize_; }
      set {
        hostMemoryBufferPreferredSize_ = value;
      }
    }

    public const int HostMemoryBufferMinSizeFieldNumber = 160;
    /// <summary>
    /// No check against HostMemoryBufferPreferredSize here, so this minimum may be set above the
    /// preferred size.
    /// </summary>
    private uint hostMemoryBufferMinSize_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint HostMemoryBufferMinSize {
      get { return hostMemoryBufferMinSize_; }
      set {
        hostMemoryBufferMinSize_ = value;
      }
    }

    public const int TotalNvmCapacityFieldNumber = 161;
    /// <summary>
    /// Held as raw bytes rather than a number; its contents are carried as they are and not
    /// interpreted in this class.
    /// </summary>
    private pb::ByteString totalNvmCapacity_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pb::ByteString TotalNvmCapacity {
      get { return totalNvmCapacity_; }
      set {
        // Null is rejected; ByteString.Empty is the cleared value.
        totalNvmCapacity_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int UnallocatedNvmCapacityFieldNumber = 162;
    /// <summary>
    /// Byte field that starts as ByteString.Empty and is shared by reference in the copy
    /// constructor, since ByteString is immutable.
    /// </summary>
    private pb::ByteString unallocatedNvmCapacity_ = pb::ByteString.Empty;

    public const int ReplayProtectedMemoryBlockSupportFieldNumber = 163;
    /// <summary>
    /// Nested message reference, null by default and cloned when copied.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.ReplayProtectedMemoryBlockSupport replayProtectedMemoryBlockSupport_;

    public const int ExtendedDeviceSelfTestTimeFieldNumber = 164;
    /// <summary>
    /// Int with a default of 0, copied by value.
    /// </summary>
    private int extendedDeviceSelfTestTime_;

    public const int DeviceSelfTestOptionsFieldNumber = 165;
    /// <summary>
    /// Nested options message; null means absent.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.DeviceSelfTestOptions deviceSelfTestOptions_;

    public const int FirmwareUpdateGranularityFieldNumber = 166;
    /// <summary>
    /// Int with a default of 0.
    /// </summary>
    private int firmwareUpdateGranularity_;

    public const int KeepAliveSupportFieldNumber = 167;
    /// <summary>
    /// Int with a default of 0, copied by value in the copy constructor.
    /// </summary>
    private int keepAliveSupport_;

    public const int HostControlledThermalMgmtAttributesFieldNumber = 168;
    /// <summary>
    /// Nested attributes message, null until assigned.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.HostControlledThermalMgmtAttributes hostControlledThermalMgmtAttributes_;

    public const int MinThermalMgmtTemperatureFieldNumber = 169;
    /// <summary>
    /// Int with a default of 0; nothing here checks it against maxThermalMgmtTemperature_.
    /// </summary>
    private int minThermalMgmtTemperature_;

    public const int MaxThermalMgmtTemperatureFieldNumber = 170;
    /// <summary>
    /// Stored independently of the minimum, with no ordering enforced.
    /// </summary>
    private int maxThermalMgmtTemperature_;

    public const int SanitizeCapFieldNumber = 171;
    /// <summary>
    /// Nested capabilities message, cloned on copy when present.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.SanitizeCap sanitizeCap_;

    public const int HostMemoryBufferMinDescriptorEntrySizeFieldNumber = 172;
    /// <summary>
    /// Unsigned 32-bit value with a default of 0.
    /// </summary>
    private uint hostMemoryBufferMinDescriptorEntrySize_;

    public const int HostMemoryMaxDescriptorsEntriesFieldNumber = 173;
    /// <summary>
    /// Signed int, unlike the unsigned descriptor entry size above it.
    /// </summary>
    private int hostMemoryMaxDescriptorsEntries_;

    public const int NvmSetIdentifierMaxFieldNumber = 174;
    /// <summary>
    /// Int with a default of 0.
    /// </summary>
    private int nvmSetIdentifierMax_;

    public const int EnduranceGroupIdentifierMaxFieldNumber = 175;
    /// <summary>
    /// Int with a default of 0.
    /// </summary>
    private int enduranceGroupIdentifierMax_;

    public const int AnaTransitionTimeFieldNumber = 176;
    /// <summary>
    /// Int with a default of 0.
    /// </summary>
    private int anaTransitionTime_;

    public const int AsymmetricNamespaceAccessCapFieldNumber = 177;
    /// <summary>
    /// Nested capabilities message; null means absent.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.AsymmetricNamespaceAccessCap asymmetricNamespaceAccessCap_;

    public const int AnaGroupIdentifierMaxFieldNumber = 178;
    /// <summary>
    /// Unsigned value with a default of 0; nothing here relates it to numberOfAnaGroupIdentifiers_.
    /// </summary>
    private uint anaGroupIdentifierMax_;

    public const int NumberOfAnaGroupIdentifiersFieldNumber = 179;
    /// <summary>
    /// Unsigned, with a default of 0.
    /// </summary>
    private uint numberOfAnaGroupIdentifiers_;

    public const int PersistentEventLogSizeFieldNumber = 180;
    /// <summary>
    /// The only ulong field, so it can hold values above the uint range used elsewhere; the default
    /// is 0.
    /// </summary>
    private ulong persistentEventLogSize_;

    /// <summary>
    /// The tags jump again, here to 337; the number has to stay fixed like every other.
    /// </summary>
    public const int SubmissionQueueEntrySizeFieldNumber = 337;
    /// <summary>
    /// Nested message, null by default and cloned when copied.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.SubmissionQueueEntrySize submissionQueueEntrySize_;

    public const int CompletionQueueEntrySizeFieldNumber = 338;
    /// <summary>
    /// Nested message with the same null-means-absent rule as the submission-queue one.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.CompletionQueueEntrySize completionQueueEntrySize_;

    public const int MaxOutstandingCommandsFieldNumber = 339;
    /// <summary>
    /// Int with a default of 0.
    /// </summary>
    private int maxOutstandingCommands_;

    public const int NumberOfNamespacesFieldNumber = 340;
    /// <summary>
    /// Unsigned, with a default of 0; nothing here checks it against maxNumberOfAllowedNamespaces_.
    /// </summary>
    private uint numberOfNamespaces_;

    public const int OptionalNvmCommandSupportFieldNumber = 341;
    /// <summary>
    /// Nested message, cloned on copy when present.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.OptionalNvmCommandSupport optionalNvmCommandSupport_;

    public const int FusedOperationSupportFieldNumber = 342;
    /// <summary>
    /// Nested message; null means absent.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.FusedOperationSupport fusedOperationSupport_;

    public const int FormatNvmAttributesFieldNumber = 343;
    /// <summary>
    /// Nested message held by reference.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.FormatNvmAttributes formatNvmAttributes_;

    public const int VolatileWriteCacheFieldNumber = 344;
    /// <summary>
    /// Nested message, null by default.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.VolatileWriteCache volatileWriteCache_;

    public const int AtomicWriteUnitNormalFieldNumber = 345;
    /// <summary>
    /// Int with a default of 0, copied by value.
    /// </summary>
    private int atomicWriteUnitNormal_;

    public const int AtomicWriteUnitPowerFailFieldNumber = 346;
    /// <summary>
    /// Int with a default of 0; it is kept separate from atomicWriteUnitNormal_ and not compared
    /// with it.
    /// </summary>
    private int atomicWriteUnitPowerFail_;

    public const int NvmVendorSpecificCommandCfgFieldNumber = 347;
    /// <summary>
    /// Nested configuration message, cloned when present.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.NvmVendorSpecificCommandCfg nvmVendorSpecificCommandCfg_;

    public const int NamespaceWriteProtectionCapFieldNumber = 348;
    /// <summary>
    /// Nested capabilities message; null means absent.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.NamespaceWriteProtectionCap namespaceWriteProtectionCap_;

    public const int AtomicCompareAndWriteUnitFieldNumber = 349;
    /// <summary>
    /// Int with a default of 0.
    /// </summary>
    private int atomicCompareAndWriteUnit_;

    public const int SglSupportFieldNumber = 350;
    /// <summary>
    /// Nested message, null by default and cloned when copied.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.SglSupport sglSupport_;

    public const int MaxNumberOfAllowedNamespacesFieldNumber = 351;
    /// <summary>
    /// Unsigned, with a default of 0.
    /// </summary>
    private uint maxNumberOfAllowedNamespaces_;

    public const int NvmSubsystemNvmeQualifiedNameFieldNumber = 352;
    /// <summary>
    /// Starts as "" like the other strings, and the copy constructor shares it by reference because
    /// strings are immutable.
    /// </summary>
    private string nvmSubsystemNvmeQualifiedName_ = "";

    public const int PowerStateDescFieldNumber = 353;
    /// <summary>
    /// Readonly, so the list object itself is never replaced or null; callers change its contents
    /// instead of assigning a new list. Each instance gets its own list, which the copy constructor
    /// clones.
    /// </summary>
    private readonly pbc::RepeatedField<global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.PowerStateDesc> powerStateDesc_ = new pbc::RepeatedField<global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.PowerStateDesc>();

    public const int VendorSpecificInfoFieldNumber = 354;
    /// <summary>
    /// Nested message, null when absent; the copy constructor clones it only when set.
    /// </summary>
    private global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.VendorSpecificInfo vendorSpecificInfo_;
  }
}

#endregion


#pragma warning restore 1591, 0612, 3021
#endregion Designer generated code
