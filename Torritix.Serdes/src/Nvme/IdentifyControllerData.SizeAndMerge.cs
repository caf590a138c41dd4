/*
 * Computes the encoded byte size of an NVMe identify-controller record and merges one record into
 * another, in the Google.Protobuf wire format. CalculateSize adds a tag plus a value size for
 * every field that is not at its default, then adds the repeated power-state list and any unknown
 * fields kept from parsing. MergeFrom(other) uses the same presence rules: non-default scalars and
 * strings overwrite, nested messages merge recursively, and the list appends.
 * MergeFrom(CodedInputStream) fills this instance from encoded bytes through the library's
 * buffer-based reader. The size must agree with what is written for the same instance, because it
 * sets length prefixes and buffer sizes.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using sys = global::System;
using scg = global::System.Collections.Generic;
using pbr = global::Google.Protobuf.Reflection;
using pbd = global::Google.Protobuf.WellKnownTypes;
using st = global::System.Threading;
using sls = global::System.Linq;
using sco = global::System.Collections.ObjectModel;
using sio = global::System.IO;

namespace Torritix.Serdes.Nvme {
  public sealed partial class IdentifyControllerData : pb::IMessage<IdentifyControllerData>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Returns the exact number of bytes this message takes when encoded. A nested message's size
    /// becomes its length prefix inside a parent, so every presence test here must match the one
    /// the writer uses. If they differ, the prefix and the bytes written will disagree.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Running total. A message where every field is at its default, the list is empty and no
      // unknown fields are kept gives 0, which encodes as nothing at all.
      int size = 0;
      // Fields at their proto3 default (zero) are left out of the encoding and so add nothing. For
      // example, PciVendorId = 300 costs 1 tag byte plus 2 varint bytes, so 3.
      if (PciVendorId != 0) {
        // The leading 1 is the tag size, a one-byte varint, which fits field numbers 1 to 15.
        // ComputeInt32Size sign-extends negative values, so any negative int32 costs 10 bytes and
        // a negative ID would cost 11 here.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(PciVendorId);
      }
      if (PciSubsystemVendorId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(PciSubsystemVendorId);
      }
      // Strings are present only when non-empty. ComputeStringSize counts a varint length prefix
      // plus the UTF-8 bytes, so "ABC" costs 1 + 1 + 3 = 5 and multi-byte characters count per
      // encoded byte, not per char.
      if (SerialNumber.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SerialNumber);
      }
      if (ModelNumber.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ModelNumber);
      }
      if (FirmwareRevision.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(FirmwareRevision);
      }
      if (RecommendedArbitrationBurst != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(RecommendedArbitrationBurst);
      }
      if (IeeeOuiIdentifier != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(IeeeOuiIdentifier);
      }
      // A nested message is present when its backing field is non-null, not when it has content.
      // An assigned but empty sub-message still costs 2 bytes: the tag and a zero length.
      if (controllerMultiPathIoAndNamespaceSharingCap_ != null) {
        // ComputeMessageSize calls the sub-message's own CalculateSize and adds a varint of that
        // length. A sub-message of 5 bytes therefore adds 1 + 1 + 5 = 7 here.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ControllerMultiPathIoAndNamespaceSharingCap);
      }
      if (MaxDataTransferSize != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(MaxDataTransferSize);
      }
      if (ControllerId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(ControllerId);
      }
      // Same null-based presence as the other nested messages. A set Version is always encoded
      // even if all its own fields are zero.
      if (version_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Version);
      }
      // Unsigned fields use ComputeUInt32Size, with no sign extension. Values 0 to 127 take one
      // byte and the largest uint takes 5, so this field costs at most 6.
      if (Rtd3ResumeLatency != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(Rtd3ResumeLatency);
      }
      if (Rtd3EntryLatency != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(Rtd3EntryLatency);
      }
      if (optionalAsynchronousEventsSupported_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(OptionalAsynchronousEventsSupported);
      }
      if (controllerAttributes_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ControllerAttributes);
      }
      if (readRecoveryLevelsSupported_ != null) {
        // From here on the tag costs 2 bytes. Under the protobuf tag encoding this means the field
        // numbers are 16 or above (up to 2047), so their tag varint no longer fits in one byte.
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(ReadRecoveryLevelsSupported);
      }
      if (ControllerType != 0) {
        // Same zero test as the one-byte-tag ints. Only the tag width differs: a value of 1 costs
        // 2 + 1 = 3.
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(ControllerType);
      }
      if (FruGloballyUniqueIdentifier.Length != 0) {
        // Byte fields are present when non-empty. ComputeBytesSize adds a length varint to the raw
        // length, so 16 bytes cost 2 + 1 + 16 = 19.
        size += 2 + pb::CodedOutputStream.ComputeBytesSize(FruGloballyUniqueIdentifier);
      }
      if (CommandRetryDelayTime1 != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(CommandRetryDelayTime1);
      }
      if (CommandRetryDelayTime2 != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(CommandRetryDelayTime2);
      }
      if (CommandRetryDelayTime3 != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(CommandRetryDelayTime3);
      }
      if (optionalAdminCommandSupport_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(OptionalAdminCommandSupport);
      }
      if (AbortCommandLimit != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(AbortCommandLimit);
      }
      if (AsynchronousEventRequestLimit != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(AsynchronousEventRequestLimit);
      }
      if (firmwareUpdates_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(FirmwareUpdates);
      }
      if (logPageAttributes_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(LogPageAttributes);
      }
      if (ErrorLogPageEntries != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(ErrorLogPageEntries);
      }
      if (NumberOfPowerStatesSupport != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(NumberOfPowerStatesSupport);
      }
      if (adminVendorSpecificCommandCfg_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(AdminVendorSpecificCommandCfg);
      }
      if (autoPowerStateTransitionAttributes_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(AutoPowerStateTransitionAttributes);
      }
      if (WarningCompositeTemperatureThreshold != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(WarningCompositeTemperatureThreshold);
      }
      if (CriticalCompositeTemperatureThreshold != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(CriticalCompositeTemperatureThreshold);
      }
      if (MaxTimeForFirmwareActivation != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(MaxTimeForFirmwareActivation);
      }
      if (HostMemoryBufferPreferredSize != 0) {
        // Unsigned again, so a large buffer size such as 200000 takes a 3-byte varint, making 5
        // bytes in all with the 2-byte tag.
        size += 2 + pb::CodedOutputStream.ComputeUInt32Size(HostMemoryBufferPreferredSize);
      }
      if (HostMemoryBufferMinSize != 0) {
        size += 2 + pb::CodedOutputStream.ComputeUInt32Size(HostMemoryBufferMinSize);
      }
      if (TotalNvmCapacity.Length != 0) {
        // Capacity is held as raw bytes rather than a number, so its size depends only on the byte
        // length, not on the value those bytes hold.
        size += 2 + pb::CodedOutputStream.ComputeBytesSize(TotalNvmCapacity);
      }
      if (UnallocatedNvmCapacity.Length != 0) {
        size += 2 + pb::CodedOutputStream.ComputeBytesSize(UnallocatedNvmCapacity);
      }
      if (replayProtectedMemoryBlockSupport_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(ReplayProtectedMemoryBlockSupport);
      }
      if (ExtendedDeviceSelfTestTime != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(ExtendedDeviceSelfTestTime);
      }
      if (deviceSelfTestOptions_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(DeviceSelfTestOptions);
      }
      if (FirmwareUpdateGranularity != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(FirmwareUpdateGranularity);
      }
      if (KeepAliveSupport != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(KeepAliveSupport);
      }
      if (hostControlledThermalMgmtAttributes_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(HostControlledThermalMgmtAttributes);
      }
      if (MinThermalMgmtTemperature != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(MinThermalMgmtTemperature);
      }
      if (MaxThermalMgmtTemperature != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(MaxThermalMgmtTemperature);
      }
      // Nested capability messages past field 15 follow the same null-presence rule, with a 2-byte
      // tag.
      if (sanitizeCap_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(SanitizeCap);
      }
      if (HostMemoryBufferMinDescriptorEntrySize != 0) {
        size += 2 + pb::CodedOutputStream.ComputeUInt32Size(HostMemoryBufferMinDescriptorEntrySize);
      }
      if (HostMemoryMaxDescriptorsEntries != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(HostMemoryMaxDescriptorsEntries);
      }
      if (NvmSetIdentifierMax != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(NvmSetIdentifierMax);
      }
      if (EnduranceGroupIdentifierMax != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(EnduranceGroupIdentifierMax);
      }
      if (AnaTransitionTime != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(AnaTransitionTime);
      }
      if (asymmetricNamespaceAccessCap_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(AsymmetricNamespaceAccessCap);
      }
      if (AnaGroupIdentifierMax != 0) {
        size += 2 + pb::CodedOutputStream.ComputeUInt32Size(AnaGroupIdentifierMax);
      }
      if (NumberOfAnaGroupIdentifiers != 0) {
        size += 2 + pb::CodedOutputStream.ComputeUInt32Size(NumberOfAnaGroupIdentifiers);
      }
      // Compared with 0UL because the property is a ulong. The largest ulong takes a 10-byte
      // varint, so at most 12 bytes here.
      if (PersistentEventLogSize != 0UL) {
        size += 2 + pb::CodedOutputStream.ComputeUInt64Size(PersistentEventLogSize);
      }
      if (submissionQueueEntrySize_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(SubmissionQueueEntrySize);
      }
      if (completionQueueEntrySize_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(CompletionQueueEntrySize);
      }
      if (MaxOutstandingCommands != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(MaxOutstandingCommands);
      }
      if (NumberOfNamespaces != 0) {
        size += 2 + pb::CodedOutputStream.ComputeUInt32Size(NumberOfNamespaces);
      }
      if (optionalNvmCommandSupport_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(OptionalNvmCommandSupport);
      }
      if (fusedOperationSupport_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(FusedOperationSupport);
      }
      if (formatNvmAttributes_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(FormatNvmAttributes);
      }
      if (volatileWriteCache_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(VolatileWriteCache);
      }
      if (AtomicWriteUnitNormal != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(AtomicWriteUnitNormal);
      }
      if (AtomicWriteUnitPowerFail != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(AtomicWriteUnitPowerFail);
      }
      if (nvmVendorSpecificCommandCfg_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(NvmVendorSpecificCommandCfg);
      }
      if (namespaceWriteProtectionCap_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(NamespaceWriteProtectionCap);
      }
      if (AtomicCompareAndWriteUnit != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(AtomicCompareAndWriteUnit);
      }
      if (sglSupport_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(SglSupport);
      }
      if (MaxNumberOfAllowedNamespaces != 0) {
        size += 2 + pb::CodedOutputStream.ComputeUInt32Size(MaxNumberOfAllowedNamespaces);
      }
      if (NvmSubsystemNvmeQualifiedName.Length != 0) {
        // The last string field. It is measured like the earlier strings, but with a 2-byte tag.
        size += 2 + pb::CodedOutputStream.ComputeStringSize(NvmSubsystemNvmeQualifiedName);
      }
      // No tag is added here because the codec supplies a tag for each element. Each descriptor
      // costs its tag, its length prefix and its own size, and an empty list adds 0.
      size += powerStateDesc_.CalculateSize(_repeated_powerStateDesc_codec);
      if (vendorSpecificInfo_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(VendorSpecificInfo);
      }
      // _unknownFields stays null until parsing meets a field number this type does not declare.
      // Counting them keeps such fields in the output when the message is written back.
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Merges another record into this one, field by field, using the same presence rules as
    /// CalculateSize. Values already set here are kept unless the other record has a non-default
    /// value for the same field.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(IdentifyControllerData other) {
      // Merging null is a no-op rather than an error, so callers may pass an optional record
      // directly.
      if (other == null) {
        return;
      }
      // Only a non-zero value overwrites. This means a zero in other can never clear a value
      // already set here. Merging PciVendorId 0 into a record holding 5 leaves 5.
      if (other.PciVendorId != 0) {
        PciVendorId = other.PciVendorId;
      }
      if (other.PciSubsystemVendorId != 0) {
        PciSubsystemVendorId = other.PciSubsystemVendorId;
      }
      // Only non-empty strings overwrite. Strings are immutable, so sharing the reference with
      // other is enough and no copy is taken.
      if (other.SerialNumber.Length != 0) {
        SerialNumber = other.SerialNumber;
      }
      if (other.ModelNumber.Length != 0) {
        ModelNumber = other.ModelNumber;
      }
      if (other.FirmwareRevision.Length != 0) {
        FirmwareRevision = other.FirmwareRevision;
      }
      if (other.RecommendedArbitrationBurst != 0) {
        RecommendedArbitrationBurst = other.RecommendedArbitrationBurst;
      }
      if (other.IeeeOuiIdentifier != 0) {
        IeeeOuiIdentifier = other.IeeeOuiIdentifier;
      }
      // Nested messages are merged, not replaced. If this side has none, an empty instance is
      // created first, then other's non-default subfields are copied into it. Subfields set only
      // on this side survive the merge.
      if (other.controllerMultiPathIoAndNamespaceSharingCap_ != null) {
        if (controllerMultiPathIoAndNamespaceSharingCap_ == null) {
          ControllerMultiPathIoAndNamespaceSharingCap = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.ControllerMultiPathIoAndNamespaceSharingCap();
        }
        // Recursion: the sub-message's MergeFrom applies the same rules one level down, so the
        // merge goes depth-first through the whole tree.
        ControllerMultiPathIoAndNamespaceSharingCap.MergeFrom(other.ControllerMultiPathIoAndNamespaceSharingCap);
      }
      if (other.MaxDataTransferSize != 0) {
        MaxDataTransferSize = other.MaxDataTransferSize;
      }
      if (other.ControllerId != 0) {
        ControllerId = other.ControllerId;
      }
      // Version follows the nested pattern. Merging a Version into an existing one updates only
      // the subfields that other has set to non-defaults.
      if (other.version_ != null) {
        if (version_ == null) {
          Version = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.Version();
        }
        Version.MergeFrom(other.Version);
      }
      if (other.Rtd3ResumeLatency != 0) {
        Rtd3ResumeLatency = other.Rtd3ResumeLatency;
      }
      if (other.Rtd3EntryLatency != 0) {
        Rtd3EntryLatency = other.Rtd3EntryLatency;
      }
      if (other.optionalAsynchronousEventsSupported_ != null) {
        if (optionalAsynchronousEventsSupported_ == null) {
          OptionalAsynchronousEventsSupported = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.OptionalAsynchronousEventsSupported();
        }
        OptionalAsynchronousEventsSupported.MergeFrom(other.OptionalAsynchronousEventsSupported);
      }
      if (other.controllerAttributes_ != null) {
        if (controllerAttributes_ == null) {
          ControllerAttributes = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.ControllerAttributes();
        }
        ControllerAttributes.MergeFrom(other.ControllerAttributes);
      }
      if (other.readRecoveryLevelsSupported_ != null) {
        if (readRecoveryLevelsSupported_ == null) {
          ReadRecoveryLevelsSupported = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.ReadRecoveryLevelsSupported();
        }
        ReadRecoveryLevelsSupported.MergeFrom(other.ReadRecoveryLevelsSupported);
      }
      if (other.ControllerType != 0) {
        ControllerType = other.ControllerType;
      }
      // ByteString is immutable, so assigning other's instance shares it without risk of later
      // changes leaking between the two records.
      if (other.FruGloballyUniqueIdentifier.Length != 0) {
        FruGloballyUniqueIdentifier = other.FruGloballyUniqueIdentifier;
      }
      if (other.CommandRetryDelayTime1 != 0) {
        CommandRetryDelayTime1 = other.CommandRetryDelayTime1;
      }
      if (other.CommandRetryDelayTime2 != 0) {
        CommandRetryDelayTime2 = other.CommandRetryDelayTime2;
      }
      if (other.CommandRetryDelayTime3 != 0) {
        CommandRetryDelayTime3 = other.CommandRetryDelayTime3;
      }
      if (other.optionalAdminCommandSupport_ != null) {
        if (optionalAdminCommandSupport_ == null) {
          OptionalAdminCommandSupport = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.OptionalAdminCommandSupport();
        }
        OptionalAdminCommandSupport.MergeFrom(other.OptionalAdminCommandSupport);
      }
      if (other.AbortCommandLimit != 0) {
        AbortCommandLimit = other.AbortCommandLimit;
      }
      if (other.AsynchronousEventRequestLimit != 0) {
        AsynchronousEventRequestLimit = other.AsynchronousEventRequestLimit;
      }
      if (other.firmwareUpdates_ != null) {
        if (firmwareUpdates_ == null) {
          FirmwareUpdates = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.FirmwareUpdates();
        }
        FirmwareUpdates.MergeFrom(other.FirmwareUpdates);
      }
      if (other.logPageAttributes_ != null) {
        if (logPageAttributes_ == null) {
          LogPageAttributes = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.LogPageAttributes();
        }
        LogPageAttributes.MergeFrom(other.LogPageAttributes);
      }
      // Counts and limits use the same overwrite-if-non-zero rule. A merge cannot lower a limit to
      // zero.
      if (other.ErrorLogPageEntries != 0) {
        ErrorLogPageEntries = other.ErrorLogPageEntries;
      }
      if (other.NumberOfPowerStatesSupport != 0) {
        NumberOfPowerStatesSupport = other.NumberOfPowerStatesSupport;
      }
      if (other.adminVendorSpecificCommandCfg_ != null) {
        if (adminVendorSpecificCommandCfg_ == null) {
          AdminVendorSpecificCommandCfg = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.AdminVendorSpecificCommandCfg();
        }
        AdminVendorSpecificCommandCfg.MergeFrom(other.AdminVendorSpecificCommandCfg);
      }
      if (other.autoPowerStateTransitionAttributes_ != null) {
        if (autoPowerStateTransitionAttributes_ == null) {
          AutoPowerStateTransitionAttributes = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.AutoPowerStateTransitionAttributes();
        }
        AutoPowerStateTransitionAttributes.MergeFrom(other.AutoPowerStateTransitionAttributes);
      }
      if (other.WarningCompositeTemperatureThreshold != 0) {
        WarningCompositeTemperatureThreshold = other.WarningCompositeTemperatureThreshold;
      }
      if (other.CriticalCompositeTemperatureThreshold != 0) {
        CriticalCompositeTemperatureThreshold = other.CriticalCompositeTemperatureThreshold;
      }
      if (other.MaxTimeForFirmwareActivation != 0) {
        MaxTimeForFirmwareActivation = other.MaxTimeForFirmwareActivation;
      }
      if (other.HostMemoryBufferPreferredSize != 0) {
        HostMemoryBufferPreferredSize = other.HostMemoryBufferPreferredSize;
      }
      if (other.HostMemoryBufferMinSize != 0) {
        HostMemoryBufferMinSize = other.HostMemoryBufferMinSize;
      }
      // The capacity byte fields are replaced whole when non-empty. They are not combined
      // numerically.
      if (other.TotalNvmCapacity.Length != 0) {
        TotalNvmCapacity = other.TotalNvmCapacity;
      }
      if (other.UnallocatedNvmCapacity.Length != 0) {
        UnallocatedNvmCapacity = other.UnallocatedNvmCapacity;
      }
      if (other.replayProtectedMemoryBlockSupport_ != null) {
        if (replayProtectedMemoryBlockSupport_ == null) {
          ReplayProtectedMemoryBlockSupport = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.ReplayProtectedMemoryBlockSupport();
        }
        ReplayProtectedMemoryBlockSupport.MergeFrom(other.ReplayProtectedMemoryBlockSupport);
      }
      if (other.ExtendedDeviceSelfTestTime != 0) {
        ExtendedDeviceSelfTestTime = other.ExtendedDeviceSelfTestTime;
      }
      if (other.deviceSelfTestOptions_ != null) {
        if (deviceSelfTestOptions_ == null) {
          DeviceSelfTestOptions = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.DeviceSelfTestOptions();
        }
        DeviceSelfTestOptions.MergeFrom(other.DeviceSelfTestOptions);
      }
      if (other.FirmwareUpdateGranularity != 0) {
        FirmwareUpdateGranularity = other.FirmwareUpdateGranularity;
      }
      if (other.KeepAliveSupport != 0) {
        KeepAliveSupport = other.KeepAliveSupport;
      }
      if (other.hostControlledThermalMgmtAttributes_ != null) {
        if (hostControlledThermalMgmtAttributes_ == null) {
          HostControlledThermalMgmtAttributes = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.HostControlledThermalMgmtAttributes();
        }
        HostControlledThermalMgmtAttributes.MergeFrom(other.HostControlledThermalMgmtAttributes);
      }
      if (other.MinThermalMgmtTemperature != 0) {
        MinThermalMgmtTemperature = other.MinThermalMgmtTemperature;
      }
      if (other.MaxThermalMgmtTemperature != 0) {
        MaxThermalMgmtTemperature = other.MaxThermalMgmtTemperature;
      }
      // SanitizeCap is created on demand like the other nested capabilities, so after a merge this
      // side is non-null whenever other's was.
      if (other.sanitizeCap_ != null) {
        if (sanitizeCap_ == null) {
          SanitizeCap = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.SanitizeCap();
        }
        SanitizeCap.MergeFrom(other.SanitizeCap);
      }
      if (other.HostMemoryBufferMinDescriptorEntrySize != 0) {
        HostMemoryBufferMinDescriptorEntrySize = other.HostMemoryBufferMinDescriptorEntrySize;
      }
      if (other.HostMemoryMaxDescriptorsEntries != 0) {
        HostMemoryMaxDescriptorsEntries = other.HostMemoryMaxDescriptorsEntries;
      }
      if (other.NvmSetIdentifierMax != 0) {
        NvmSetIdentifierMax = other.NvmSetIdentifierMax;
      }
      if (other.EnduranceGroupIdentifierMax != 0) {
        EnduranceGroupIdentifierMax = other.EnduranceGroupIdentifierMax;
      }
      if (other.AnaTransitionTime != 0) {
        AnaTransitionTime = other.AnaTransitionTime;
      }
      if (other.asymmetricNamespaceAccessCap_ != null) {
        if (asymmetricNamespaceAccessCap_ == null) {
          AsymmetricNamespaceAccessCap = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.AsymmetricNamespaceAccessCap();
        }
        AsymmetricNamespaceAccessCap.MergeFrom(other.AsymmetricNamespaceAccessCap);
      }
      if (other.AnaGroupIdentifierMax != 0) {
        AnaGroupIdentifierMax = other.AnaGroupIdentifierMax;
      }
      if (other.NumberOfAnaGroupIdentifiers != 0) {
        NumberOfAnaGroupIdentifiers = other.NumberOfAnaGroupIdentifiers;
      }
      // Same rule for the ulong field. Only a non-zero size replaces the current one.
      if (other.PersistentEventLogSize != 0UL) {
        PersistentEventLogSize = other.PersistentEventLogSize;
      }
      if (other.submissionQueueEntrySize_ != null) {
        if (submissionQueueEntrySize_ == null) {
          SubmissionQueueEntrySize = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.SubmissionQueueEntrySize();
        }
        SubmissionQueueEntrySize.MergeFrom(other.SubmissionQueueEntrySize);
      }
      if (other.completionQueueEntrySize_ != null) {
        if (completionQueueEntrySize_ == null) {
          CompletionQueueEntrySize = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.CompletionQueueEntrySize();
        }
        CompletionQueueEntrySize.MergeFrom(other.CompletionQueueEntrySize);
      }
      if (other.MaxOutstandingCommands != 0) {
        MaxOutstandingCommands = other.MaxOutstandingCommands;
      }
      if (other.NumberOfNamespaces != 0) {
        NumberOfNamespaces = other.NumberOfNamespaces;
      }
      if (other.optionalNvmCommandSupport_ != null) {
        if (optionalNvmCommandSupport_ == null) {
          OptionalNvmCommandSupport = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.OptionalNvmCommandSupport();
        }
        OptionalNvmCommandSupport.MergeFrom(other.OptionalNvmCommandSupport);
      }
      if (other.fusedOperationSupport_ != null) {
        if (fusedOperationSupport_ == null) {
          FusedOperationSupport = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.FusedOperationSupport();
        }
        FusedOperationSupport.MergeFrom(other.FusedOperationSupport);
      }
      if (other.formatNvmAttributes_ != null) {
        if (formatNvmAttributes_ == null) {
          FormatNvmAttributes = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.FormatNvmAttributes();
        }
        FormatNvmAttributes.MergeFrom(other.FormatNvmAttributes);
      }
      if (other.volatileWriteCache_ != null) {
        if (volatileWriteCache_ == null) {
          VolatileWriteCache = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.VolatileWriteCache();
        }
        VolatileWriteCache.MergeFrom(other.VolatileWriteCache);
      }
      if (other.AtomicWriteUnitNormal != 0) {
        AtomicWriteUnitNormal = other.AtomicWriteUnitNormal;
      }
      if (other.AtomicWriteUnitPowerFail != 0) {
        AtomicWriteUnitPowerFail = other.AtomicWriteUnitPowerFail;
      }
      if (other.nvmVendorSpecificCommandCfg_ != null) {
        if (nvmVendorSpecificCommandCfg_ == null) {
          NvmVendorSpecificCommandCfg = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.NvmVendorSpecificCommandCfg();
        }
        NvmVendorSpecificCommandCfg.MergeFrom(other.NvmVendorSpecificCommandCfg);
      }
      if (other.namespaceWriteProtectionCap_ != null) {
        if (namespaceWriteProtectionCap_ == null) {
          NamespaceWriteProtectionCap = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.NamespaceWriteProtectionCap();
        }
        NamespaceWriteProtectionCap.MergeFrom(other.NamespaceWriteProtectionCap);
      }
      if (other.AtomicCompareAndWriteUnit != 0) {
        AtomicCompareAndWriteUnit = other.AtomicCompareAndWriteUnit;
      }
      if (other.sglSupport_ != null) {
        if (sglSupport_ == null) {
          SglSupport = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.SglSupport();
        }
        SglSupport.MergeFrom(other.SglSupport);
      }
      if (other.MaxNumberOfAllowedNamespaces != 0) {
        MaxNumberOfAllowedNamespaces = other.MaxNumberOfAllowedNamespaces;
      }
      // The last scalar-style field before the repeated list. An empty name in other leaves this
      // side's name unchanged.
      if (other.NvmSubsystemNvmeQualifiedName.Length != 0) {
        NvmSubsystemNvmeQualifiedName = other.NvmSubsystemNvmeQualifiedName;
      }
      // Repeated descriptors are appended after this side's existing entries, never replaced or
      // de-duplicated. Merging two records with 3 entries each gives 6.
      powerStateDesc_.Add(other.powerStateDesc_);
      if (other.vendorSpecificInfo_ != null) {
        if (vendorSpecificInfo_ == null) {
          VendorSpecificInfo = new global::Torritix.Serdes.Nvme.IdentifyControllerData.Types.VendorSpecificInfo();
        }
        VendorSpecificInfo.MergeFrom(other.VendorSpecificInfo);
      }
      // Unknown fields from both sides are combined. The result stays null only when neither side
      // kept any, which is what CalculateSize checks before counting them.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Reads encoded fields from the stream into this instance. Like the object overload, it merges
    /// rather than resets: fields already set stay unless the stream carries them.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage sends the read through the IBufferMessage path of this partial type, so
      // parsing shares one implementation for streams and buffers.
      input.ReadRawMessage(this);
    }
  }
}
