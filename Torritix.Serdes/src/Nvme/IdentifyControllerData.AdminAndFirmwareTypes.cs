/*
 * Converts NVMe identify-controller capability flags between C# objects and protobuf wire bytes,
 * using three message types nested in IdentifyControllerData: recovery-level flags, optional admin
 * command support flags and firmware update settings. Parsing runs through InternalMergeFrom,
 * which reads tags in a loop and either assigns the matching field or keeps the bytes in
 * _unknownFields. Writing goes through WriteTo into the library, which calls back into the type's
 * IBufferMessage write method. In OptionalAdminCommandSupport that method emits only true flags,
 * in field-number order, and then the unknown bytes. In that class the copy constructor, Equals,
 * GetHashCode, CalculateSize, both merge paths and the writer all list the same ten fields, so a
 * new field has to be added to each of them.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Torritix.Serdes.Nvme {
#region Messages
public sealed partial class IdentifyControllerData : pb::IMessage<IdentifyControllerData>
    , pb::IBufferMessage
{
  /// <summary>Holder for nested types.</summary>
  public static partial class Types {
    public sealed partial class ReadRecoveryLevelsSupported : pb::IMessage<ReadRecoveryLevelsSupported>
        , pb::IBufferMessage
    {
      /// <summary>
      /// Fills this instance from the parse context by reading tags until ReadTag returns 0, which
      /// marks the end of the input or of the current length limit. Existing values are overwritten
      /// only for fields that appear in the input.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
        uint tag;
        // Each tag is (field number << 3) | wire type. Every field here is a bool sent as a varint
        // (wire type 0), so field n arrives as tag 8n.
        while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              // A tag with no matching case is kept in _unknownFields rather than dropped or
              // treated as an error. This includes a known field number sent with a different wire
              // type, because its tag value differs from 8n.
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
              break;
            case 8: {
              // Tag 8 is field 1. ReadBool treats any nonzero varint as true, and a repeated tag
              // overwrites the earlier value, so the last occurrence wins.
              Level0 = input.ReadBool();
              break;
            }
            case 16: {
              Level1 = input.ReadBool();
              break;
            }
            case 24: {
              Level2 = input.ReadBool();
              break;
            }
            case 32: {
              Level3 = input.ReadBool();
              break;
            }
            case 40: {
              Level4 = input.ReadBool();
              break;
            }
            case 48: {
              Level5 = input.ReadBool();
              break;
            }
            // The switch matches tags by value, so input may list fields in any order; the
            // ascending case order has no effect on parsing.
            case 56: {
              Level6 = input.ReadBool();
              break;
            }
            case 64: {
              Level7 = input.ReadBool();
              break;
            }
            case 72: {
              Level8 = input.ReadBool();
              break;
            }
            case 80: {
              Level9 = input.ReadBool();
              break;
            }
            case 88: {
              Level10 = input.ReadBool();
              break;
            }
            case 96: {
              Level11 = input.ReadBool();
              break;
            }
            case 104: {
              Level12 = input.ReadBool();
              break;
            }
            case 112: {
              Level13 = input.ReadBool();
              break;
            }
            case 120: {
              Level14 = input.ReadBool();
              break;
            }
            // Field 16 gives tag 16 << 3 = 128, the first tag that takes two varint bytes on the
            // wire. ReadTag has already decoded those bytes into the single uint compared here.
            case 128: {
              Level15 = input.ReadBool();
              break;
            }
          }
        }
      }

      /// <summary>
      /// Single shared parser. Its factory creates an empty instance, and parsing then fills it
      /// through InternalMergeFrom.
      /// </summary>
      private static readonly pb::MessageParser<ReadRecoveryLevelsSupported> _parser = new pb::MessageParser<ReadRecoveryLevelsSupported>(() => new ReadRecoveryLevelsSupported());
    }

    ///<summary>

    /// Optional Admin Commands Support
    ///</summary>
    public sealed class OptionalAdminCommandSupport : pb::IMessage<OptionalAdminCommandSupport>
        , pb::IBufferMessage
    {
      /// <summary>
      /// Holds bytes for field numbers this class does not recognize. It stays null until such a
      /// field is parsed or merged in, which is why the writer, CalculateSize and GetHashCode check
      /// it for null first.
      /// </summary>
      private pb::UnknownFieldSet _unknownFields;

      /// <summary>
      /// Entry point for parsing bytes into a new OptionalAdminCommandSupport; every caller gets
      /// the same static parser object.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public static pb::MessageParser<OptionalAdminCommandSupport> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public static pbr::MessageDescriptor Descriptor {
        // Index 5 selects this type from the parent's nested message types in their declared
        // order, and FirmwareUpdates uses 6. The index must track the nested message's position in
        // the schema, or reflection and JSON formatting would see another type's fields.
        get { return global::Torritix.Serdes.Nvme.IdentifyControllerData.Descriptor.NestedTypes[5]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      pbr::MessageDescriptor pb::IMessage.Descriptor {
        // Lets code that holds only an IMessage reach the same static descriptor.
        get { return Descriptor; }
      }

      /// <summary>
      /// Every flag starts false and _unknownFields starts null. The parser's factory relies on
      /// this empty state before it merges input.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public OptionalAdminCommandSupport() {
      }

      /// <summary>
      /// Copies every flag by value. _unknownFields goes through UnknownFieldSet.Clone, so the copy
      /// and the source do not share one set of unknown bytes.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public OptionalAdminCommandSupport(OptionalAdminCommandSupport other) : this() {
        supportSecuritySendSecurityReceive_ = other.supportSecuritySendSecurityReceive_;
        supportFormatNvm_ = other.supportFormatNvm_;
        supportFirmwareActivateFirmwareDownload_ = other.supportFirmwareActivateFirmwareDownload_;
        supportNamespaceMgmtAndAttachment_ = other.supportNamespaceMgmtAndAttachment_;
        supportDeviceSelfTest_ = other.supportDeviceSelfTest_;
        supportDirectiveSendAndDirectiveReceive_ = other.supportDirectiveSendAndDirectiveReceive_;
        supportNvmeMiSendAndNvmeMiReceive_ = other.supportNvmeMiSendAndNvmeMiReceive_;
        supportVirtualizationMgmt_ = other.supportVirtualizationMgmt_;
        supportDoorbellBufferConfig_ = other.supportDoorbellBufferConfig_;
        supportGetLbaStatus_ = other.supportGetLbaStatus_;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public OptionalAdminCommandSupport Clone() {
        // Relies entirely on the copy constructor, so a field that is not copied there would come
        // back false in every clone.
        return new OptionalAdminCommandSupport(this);
      }

      /// <summary>Field number for the "supportSecuritySendSecurityReceive" field.</summary>
      public const int SupportSecuritySendSecurityReceiveFieldNumber = 1;
      /// <summary>
      /// Backing field for field number 1. False is the proto3 default and is never written, so
      /// after a round trip an explicit false cannot be told apart from an absent field.
      /// </summary>
      private bool supportSecuritySendSecurityReceive_;
      /// <summary>
      /// supportSecuritySendSecurityReceive
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool SupportSecuritySendSecurityReceive {
        get { return supportSecuritySendSecurityReceive_; }
        set {
          // The setter has no checks or side effects; both bool values are valid.
          supportSecuritySendSecurityReceive_ = value;
        }
      }

      /// <summary>Field number for the "supportFormatNvm" field.</summary>
      public const int SupportFormatNvmFieldNumber = 2;
      private bool supportFormatNvm_;
      /// <summary>
      /// supportFormatNvm
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool SupportFormatNvm {
        get { return supportFormatNvm_; }
        set {
          supportFormatNvm_ = value;
        }
      }

      /// <summary>Field number for the "supportFirmwareActivateFirmwareDownload" field.</summary>
      public const int SupportFirmwareActivateFirmwareDownloadFieldNumber = 3;
      private bool supportFirmwareActivateFirmwareDownload_;
      /// <summary>
      /// supportFirmwareActivateFirmwareDownload
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool SupportFirmwareActivateFirmwareDownload {
        get { return supportFirmwareActivateFirmwareDownload_; }
        set {
          supportFirmwareActivateFirmwareDownload_ = value;
        }
      }

      /// <summary>Field number for the "supportNamespaceMgmtAndAttachment" field.</summary>
      public const int SupportNamespaceMgmtAndAttachmentFieldNumber = 4;
      private bool supportNamespaceMgmtAndAttachment_;
      /// <summary>
      /// supportNamespaceMgmtAndAttachment
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool SupportNamespaceMgmtAndAttachment {
        get { return supportNamespaceMgmtAndAttachment_; }
        set {
          supportNamespaceMgmtAndAttachment_ = value;
        }
      }

      /// <summary>Field number for the "supportDeviceSelfTest" field.</summary>
      public const int SupportDeviceSelfTestFieldNumber = 5;
      private bool supportDeviceSelfTest_;
      /// <summary>
      /// supportDeviceSelfTest
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool SupportDeviceSelfTest {
        get { return supportDeviceSelfTest_; }
        set {
          supportDeviceSelfTest_ = value;
        }
      }

      /// <summary>Field number for the "supportDirectiveSendAndDirectiveReceive" field.</summary>
      public const int SupportDirectiveSendAndDirectiveReceiveFieldNumber = 6;
      private bool supportDirectiveSendAndDirectiveReceive_;
      /// <summary>
      /// supportDirectiveSendAndDirectiveReceive
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool SupportDirectiveSendAndDirectiveReceive {
        get { return supportDirectiveSendAndDirectiveReceive_; }
        set {
          supportDirectiveSendAndDirectiveReceive_ = value;
        }
      }

      /// <summary>Field number for the "supportNvmeMiSendAndNvmeMiReceive" field.</summary>
      public const int SupportNvmeMiSendAndNvmeMiReceiveFieldNumber = 7;
      /// <summary>
      /// Field number 7, written and read with tag 56. The setters in this class do not validate
      /// input, so any combination of the ten flags is accepted.
      /// </summary>
      private bool supportNvmeMiSendAndNvmeMiReceive_;
      /// <summary>
      /// supportNvmeMiSendAndNvmeMiReceive
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool SupportNvmeMiSendAndNvmeMiReceive {
        get { return supportNvmeMiSendAndNvmeMiReceive_; }
        set {
          supportNvmeMiSendAndNvmeMiReceive_ = value;
        }
      }

      /// <summary>Field number for the "supportVirtualizationMgmt" field.</summary>
      public const int SupportVirtualizationMgmtFieldNumber = 8;
      private bool supportVirtualizationMgmt_;
      /// <summary>
      /// supportVirtualizationMgmt
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool SupportVirtualizationMgmt {
        get { return supportVirtualizationMgmt_; }
        set {
          supportVirtualizationMgmt_ = value;
        }
      }

      /// <summary>Field number for the "supportDoorbellBufferConfig" field.</summary>
      public const int SupportDoorbellBufferConfigFieldNumber = 9;
      private bool supportDoorbellBufferConfig_;
      /// <summary>
      /// supportDoorbellBufferConfig
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool SupportDoorbellBufferConfig {
        get { return supportDoorbellBufferConfig_; }
        set {
          supportDoorbellBufferConfig_ = value;
        }
      }

      /// <summary>Field number for the "supportGetLbaStatus" field.</summary>
      public const int SupportGetLbaStatusFieldNumber = 10;
      /// <summary>
      /// Field number 10, the highest in this class. Its tag of 80 still fits in one byte, which
      /// CalculateSize depends on.
      /// </summary>
      private bool supportGetLbaStatus_;
      /// <summary>
      /// supportGetLbaStatus
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool SupportGetLbaStatus {
        get { return supportGetLbaStatus_; }
        set {
          supportGetLbaStatus_ = value;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public override bool Equals(object other) {
        // The 'as' cast turns an object of any other type into null, and the typed overload
        // answers null with false.
        return Equals(other as OptionalAdminCommandSupport);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool Equals(OptionalAdminCommandSupport other) {
        // A null argument is never equal, not even to an instance whose flags are all false.
        if (ReferenceEquals(other, null)) {
          return false;
        }
        // The same reference returns true at once, without comparing any fields.
        if (ReferenceEquals(other, this)) {
          return true;
        }
        if (SupportSecuritySendSecurityReceive != other.SupportSecuritySendSecurityReceive) return false;
        if (SupportFormatNvm != other.SupportFormatNvm) return false;
        if (SupportFirmwareActivateFirmwareDownload != other.SupportFirmwareActivateFirmwareDownload) return false;
        if (SupportNamespaceMgmtAndAttachment != other.SupportNamespaceMgmtAndAttachment) return false;
        if (SupportDeviceSelfTest != other.SupportDeviceSelfTest) return false;
        if (SupportDirectiveSendAndDirectiveReceive != other.SupportDirectiveSendAndDirectiveReceive) return false;
        if (SupportNvmeMiSendAndNvmeMiReceive != other.SupportNvmeMiSendAndNvmeMiReceive) return false;
        if (SupportVirtualizationMgmt != other.SupportVirtualizationMgmt) return false;
        if (SupportDoorbellBufferConfig != other.SupportDoorbellBufferConfig) return false;
        if (SupportGetLbaStatus != other.SupportGetLbaStatus) return false;
        // Unknown fields take part in equality, so two instances with the same ten flags differ if
        // only one parsed extra unrecognized fields. The static object.Equals call treats two null
        // sets as equal.
        return Equals(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public override int GetHashCode() {
        // Starts at 1 and XORs in the hash of each flag that is true, so default flags leave the
        // hash unchanged and equal instances hash alike. Example: with only SupportFormatNvm true,
        // the hash is 1 ^ true.GetHashCode() = 1 ^ 1 = 0.
        int hash = 1;
        if (SupportSecuritySendSecurityReceive != false) hash ^= SupportSecuritySendSecurityReceive.GetHashCode();
        if (SupportFormatNvm != false) hash ^= SupportFormatNvm.GetHashCode();
        if (SupportFirmwareActivateFirmwareDownload != false) hash ^= SupportFirmwareActivateFirmwareDownload.GetHashCode();
        if (SupportNamespaceMgmtAndAttachment != false) hash ^= SupportNamespaceMgmtAndAttachment.GetHashCode();
        if (SupportDeviceSelfTest != false) hash ^= SupportDeviceSelfTest.GetHashCode();
        if (SupportDirectiveSendAndDirectiveReceive != false) hash ^= SupportDirectiveSendAndDirectiveReceive.GetHashCode();
        if (SupportNvmeMiSendAndNvmeMiReceive != false) hash ^= SupportNvmeMiSendAndNvmeMiReceive.GetHashCode();
        if (SupportVirtualizationMgmt != false) hash ^= SupportVirtualizationMgmt.GetHashCode();
        if (SupportDoorbellBufferConfig != false) hash ^= SupportDoorbellBufferConfig.GetHashCode();
        if (SupportGetLbaStatus != false) hash ^= SupportGetLbaStatus.GetHashCode();
        if (_unknownFields != null) {
          hash ^= _unknownFields.GetHashCode();
        }
        return hash;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public override string ToString() {
        // Produces JSON text for logging or debugging through the library's diagnostic formatter;
        // this is not the binary wire form.
        return pb::JsonFormatter.ToDiagnosticString(this);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public void WriteTo(pb::CodedOutputStream output) {
        // Hands the stream to the library, which serializes through InternalWriteTo below by way
        // of IBufferMessage.
        output.WriteRawMessage(this);
      }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
        // Writes flags in ascending field-number order and skips any that are false, matching
        // proto3 defaults. Each raw tag is field << 3 with wire type 0, from 8 for field 1 up to
        // 80 for field 10.
        if (SupportSecuritySendSecurityReceive != false) {
          output.WriteRawTag(8);
          output.WriteBool(SupportSecuritySendSecurityReceive);
        }
        if (SupportFormatNvm != false) {
          output.WriteRawTag(16);
          output.WriteBool(SupportFormatNvm);
        }
        if (SupportFirmwareActivateFirmwareDownload != false) {
          output.WriteRawTag(24);
          output.WriteBool(SupportFirmwareActivateFirmwareDownload);
        }
        if (SupportNamespaceMgmtAndAttachment != false) {
          output.WriteRawTag(32);
          output.WriteBool(SupportNamespaceMgmtAndAttachment);
        }
        if (SupportDeviceSelfTest != false) {
          output.WriteRawTag(40);
          output.WriteBool(SupportDeviceSelfTest);
        }
        if (SupportDirectiveSendAndDirectiveReceive != false) {
          output.WriteRawTag(48);
          output.WriteBool(SupportDirectiveSendAndDirectiveReceive);
        }
        if (SupportNvmeMiSendAndNvmeMiReceive != false) {
          output.WriteRawTag(56);
          output.WriteBool(SupportNvmeMiSendAndNvmeMiReceive);
        }
        if (SupportVirtualizationMgmt != false) {
          output.WriteRawTag(64);
          output.WriteBool(SupportVirtualizationMgmt);
        }
        if (SupportDoorbellBufferConfig != false) {
          output.WriteRawTag(72);
          output.WriteBool(SupportDoorbellBufferConfig);
        }
        if (SupportGetLbaStatus != false) {
          output.WriteRawTag(80);
          output.WriteBool(SupportGetLbaStatus);
        }
        // Unknown bytes are appended after the known fields, so they survive a parse-then-write
        // round trip.
        if (_unknownFields != null) {
          _unknownFields.WriteTo(ref output);
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public int CalculateSize() {
        // Must count exactly the bytes that InternalWriteTo emits. Each true flag costs 2 bytes:
        // one tag byte, since tags below 128 fit one varint byte, and one byte for the bool.
        // Example: three true flags plus no unknown fields give 6, and all false gives 0. A field
        // numbered 16 or higher would need 2 tag bytes, as Level15's tag 128 does.
        int size = 0;
        if (SupportSecuritySendSecurityReceive != false) {
          size += 1 + 1;
        }
        if (SupportFormatNvm != false) {
          size += 1 + 1;
        }
        if (SupportFirmwareActivateFirmwareDownload != false) {
          size += 1 + 1;
        }
        if (SupportNamespaceMgmtAndAttachment != false) {
          size += 1 + 1;
        }
        if (SupportDeviceSelfTest != false) {
          size += 1 + 1;
        }
        if (SupportDirectiveSendAndDirectiveReceive != false) {
          size += 1 + 1;
        }
        if (SupportNvmeMiSendAndNvmeMiReceive != false) {
          size += 1 + 1;
        }
        if (SupportVirtualizationMgmt != false) {
          size += 1 + 1;
        }
        if (SupportDoorbellBufferConfig != false) {
          size += 1 + 1;
        }
        if (SupportGetLbaStatus != false) {
          size += 1 + 1;
        }
        if (_unknownFields != null) {
          size += _unknownFields.CalculateSize();
        }
        return size;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public void MergeFrom(OptionalAdminCommandSupport other) {
        // Merging null does nothing rather than throwing.
        if (other == null) {
          return;
        }
        // Only true values are copied, so a merge can turn a flag on but never off. Example: if
        // this instance has SupportFormatNvm true and other has it false, it is still true after
        // the merge.
        if (other.SupportSecuritySendSecurityReceive != false) {
          SupportSecuritySendSecurityReceive = other.SupportSecuritySendSecurityReceive;
        }
        if (other.SupportFormatNvm != false) {
          SupportFormatNvm = other.SupportFormatNvm;
        }
        if (other.SupportFirmwareActivateFirmwareDownload != false) {
          SupportFirmwareActivateFirmwareDownload = other.SupportFirmwareActivateFirmwareDownload;
        }
        if (other.SupportNamespaceMgmtAndAttachment != false) {
          SupportNamespaceMgmtAndAttachment = other.SupportNamespaceMgmtAndAttachment;
        }
        if (other.SupportDeviceSelfTest != false) {
          SupportDeviceSelfTest = other.SupportDeviceSelfTest;
        }
        if (other.SupportDirectiveSendAndDirectiveReceive != false) {
          SupportDirectiveSendAndDirectiveReceive = other.SupportDirectiveSendAndDirectiveReceive;
        }
        if (other.SupportNvmeMiSendAndNvmeMiReceive != false) {
          SupportNvmeMiSendAndNvmeMiReceive = other.SupportNvmeMiSendAndNvmeMiReceive;
        }
        if (other.SupportVirtualizationMgmt != false) {
          SupportVirtualizationMgmt = other.SupportVirtualizationMgmt;
        }
        if (other.SupportDoorbellBufferConfig != false) {
          SupportDoorbellBufferConfig = other.SupportDoorbellBufferConfig;
        }
        if (other.SupportGetLbaStatus != false) {
          SupportGetLbaStatus = other.SupportGetLbaStatus;
        }
        // Combines other's unknown bytes with this instance's set, so unrecognized data from both
        // sides is kept.
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public void MergeFrom(pb::CodedInputStream input) {
        // Reads to the end of the input and merges into the current values without clearing them
        // first. A reused instance therefore keeps any field the input does not mention.
        input.ReadRawMessage(this);
      }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
        uint tag;
        // Same tag loop as ReadRecoveryLevelsSupported. Here tags 8 through 80, in steps of 8, map
        // to fields 1 through 10.
        while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
              break;
            case 8: {
              // An explicit false on the wire still overwrites an earlier true.
              // MergeFrom(OptionalAdminCommandSupport) is different: it ignores false values.
              SupportSecuritySendSecurityReceive = input.ReadBool();
              break;
            }
            case 16: {
              SupportFormatNvm = input.ReadBool();
              break;
            }
            case 24: {
              SupportFirmwareActivateFirmwareDownload = input.ReadBool();
              break;
            }
            case 32: {
              SupportNamespaceMgmtAndAttachment = input.ReadBool();
              break;
            }
            case 40: {
              SupportDeviceSelfTest = input.ReadBool();
              break;
            }
            case 48: {
              SupportDirectiveSendAndDirectiveReceive = input.ReadBool();
              break;
            }
            case 56: {
              SupportNvmeMiSendAndNvmeMiReceive = input.ReadBool();
              break;
            }
            case 64: {
              SupportVirtualizationMgmt = input.ReadBool();
              break;
            }
            case 72: {
              SupportDoorbellBufferConfig = input.ReadBool();
              break;
            }
            case 80: {
              // Field 10 is the last known tag. Any higher field number falls to the default case
              // and ends up in _unknownFields.
              SupportGetLbaStatus = input.ReadBool();
              break;
            }
          }
        }
      }
      /// <summary>
      /// Shared parser whose factory returns an empty instance for InternalMergeFrom to fill.
      /// </summary>
      private static readonly pb::MessageParser<OptionalAdminCommandSupport> _parser = new pb::MessageParser<OptionalAdminCommandSupport>(() => new OptionalAdminCommandSupport());
    }

    ///<summary>

    ///Firmware Updates (FRMW)
    ///</summary>
    public sealed partial class FirmwareUpdates : pb::IMessage<FirmwareUpdates>
        , pb::IBufferMessage
    {
      /// <summary>
      /// Holds unrecognized field bytes for FirmwareUpdates; it stays null until one is parsed or
      /// merged in.
      /// </summary>
      private pb::UnknownFieldSet _unknownFields;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public static pb::MessageParser<FirmwareUpdates> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public static pbr::MessageDescriptor Descriptor {
        // Index 6 is the next nested message after OptionalAdminCommandSupport's 5, in schema
        // declaration order.
        get { return global::Torritix.Serdes.Nvme.IdentifyControllerData.Descriptor.NestedTypes[6]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public FirmwareUpdates() {
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public FirmwareUpdates(FirmwareUpdates other) : this() {
        // Copies the two flags and the slot count by value. The unknown-field set is cloned so the
        // copy does not share it with the source.
        firstFirmwareSlotReadOnly_ = other.firstFirmwareSlotReadOnly_;
        numberOfFirmwareSlots_ = other.numberOfFirmwareSlots_;
        supportFirmwareActivationWithoutReset_ = other.supportFirmwareActivationWithoutReset_;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public FirmwareUpdates Clone() {
        // Like OptionalAdminCommandSupport.Clone, this depends on the copy constructor listing
        // every field.
        return new FirmwareUpdates(this);
      }

      /// <summary>Field number for the "firstFirmwareSlotReadOnly" field.</summary>
      public const int FirstFirmwareSlotReadOnlyFieldNumber = 1;
      /// <summary>
      /// Field number 1 of FirmwareUpdates. Like the flags above, false is its default and is
      /// treated as unset.
      /// </summary>
      private bool firstFirmwareSlotReadOnly_;
      /// <summary>
      /// firstFirmwareSlotReadOnly
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool FirstFirmwareSlotReadOnly {
        get { return firstFirmwareSlotReadOnly_; }
        set {
          firstFirmwareSlotReadOnly_ = value;
        }
      }

      /// <summary>Field number for the "numberOfFirmwareSlots" field.</summary>
      public const int NumberOfFirmwareSlotsFieldNumber = 2;
      /// <summary>
      /// Plain int with no range check, so negative values are accepted. Zero is its default, so
      /// GetHashCode skips it and a count of zero counts as unset, just as false does for the
      /// flags.
      /// </summary>
      private int numberOfFirmwareSlots_;
      /// <summary>
      /// numberOfFirmwareSlots
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public int NumberOfFirmwareSlots {
        get { return numberOfFirmwareSlots_; }
        set {
          numberOfFirmwareSlots_ = value;
        }
      }

      /// <summary>Field number for the "supportFirmwareActivationWithoutReset" field.</summary>
      public const int SupportFirmwareActivationWithoutResetFieldNumber = 3;
      private bool supportFirmwareActivationWithoutReset_;
      /// <summary>
      /// supportFirmwareActivationWithoutReset
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool SupportFirmwareActivationWithoutReset {
        get { return supportFirmwareActivationWithoutReset_; }
        set {
          supportFirmwareActivationWithoutReset_ = value;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public override bool Equals(object other) {
        // Returns false for null or for an object of another type, through the 'as' cast.
        return Equals(other as FirmwareUpdates);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool Equals(FirmwareUpdates other) {
        if (ReferenceEquals(other, null)) {
          return false;
        }
        if (ReferenceEquals(other, this)) {
          return true;
        }
        // Compares the two flags and the slot count in turn and stops at the first mismatch.
        // Unknown fields are compared last.
        if (FirstFirmwareSlotReadOnly != other.FirstFirmwareSlotReadOnly) return false;
        if (NumberOfFirmwareSlots != other.NumberOfFirmwareSlots) return false;
        if (SupportFirmwareActivationWithoutReset != other.SupportFirmwareActivationWithoutReset) return false;
        return Equals(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public override int GetHashCode() {
        // Same XOR scheme as in OptionalAdminCommandSupport. An int's hash is its own value, so a
        // slot count of 3 with both flags false and no unknown fields gives 1 ^ 3 = 2.
        int hash = 1;
        if (FirstFirmwareSlotReadOnly != false) hash ^= FirstFirmwareSlotReadOnly.GetHashCode();
        if (NumberOfFirmwareSlots != 0) hash ^= NumberOfFirmwareSlots.GetHashCode();
        if (SupportFirmwareActivationWithoutReset != false) hash ^= SupportFirmwareActivationWithoutReset.GetHashCode();
        if (_unknownFields != null) {
          hash ^= _unknownFields.GetHashCode();
        }
        return hash;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public override string ToString() {
        // Returns JSON text meant for diagnostics, not the binary encoding.
        return pb::JsonFormatter.ToDiagnosticString(this);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public void WriteTo(pb::CodedOutputStream output) {
        // Serializes through the library's buffer path, which calls back into this type's
        // IBufferMessage write method.
        output.WriteRawMessage(this);
      }
    }

  }
  #endregion

}
}

#endregion Designer generated code
