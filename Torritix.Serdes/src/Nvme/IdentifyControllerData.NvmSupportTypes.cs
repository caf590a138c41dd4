/*
 * Protocol buffer message types nested under IdentifyControllerData.Types, each holding a few bool
 * or int capability values, with their wire reading, writing, sizing, equality, hashing, cloning
 * and merging. Parsing goes from Parser or MergeFrom(CodedInputStream) through ReadRawMessage into
 * InternalMergeFrom, which assigns properties by tag and keeps unrecognised fields in
 * _unknownFields. Writing goes from WriteTo through WriteRawMessage into InternalWriteTo, and
 * CalculateSize must count exactly the bytes that InternalWriteTo emits. Values at their default
 * of false or 0 are neither written nor merged, so the default and "not present" look the same.
 * Unknown fields survive a parse and write round trip.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
namespace Torritix.Serdes.Nvme {
  public sealed partial class IdentifyControllerData : pb::IMessage<IdentifyControllerData>
      , pb::IBufferMessage
      , pb::IMessage
      , global::System.IEquatable<IdentifyControllerData>
      , pb::IDeepCloneable<IdentifyControllerData>
  {
    public static partial class Types {
      /// <summary>
      /// Indicates Optional NVM Command Support
      /// </summary>
      public sealed partial class OptionalNvmCommandSupport : pb::IMessage<OptionalNvmCommandSupport>
          , pb::IBufferMessage
          , pb::IMessage
          , global::System.IEquatable<OptionalNvmCommandSupport>
          , pb::IDeepCloneable<OptionalNvmCommandSupport>
      {
        /// <summary>
        /// Reads tags until ReadTag returns 0 at the end of the input. Each tag is the field number
        /// shifted left three bits, plus wire type 0 for varint, so tag 8 is field 1 and tag 64 is
        /// field 8, and each maps to one bool property. Any other tag, including a known field
        /// number sent with another wire type, goes to _unknownFields, so it is kept and written
        /// back out. If a tag repeats, each read overwrites the property, so the last value wins.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              // MergeFieldFrom consumes the whole field from the input, and its result is stored
              // back because the set may start out null and be created here. Without this, the
              // loop would stall on the unread field bytes.
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
              break;
            case 8: {
              SupportCompare = input.ReadBool();
              break;
            }
            case 16: {
              SupportWriteUncorrectable = input.ReadBool();
              break;
            }
            case 24: {
              SupportDataSetMgmt = input.ReadBool();
              break;
            }
            case 32: {
              SupportWriteZeroes = input.ReadBool();
              break;
            }
            case 40: {
              SupportSetFeaturesSave = input.ReadBool();
              break;
            }
            case 48: {
              SupportReservations = input.ReadBool();
              break;
            }
            case 56: {
              SupportTimestamp = input.ReadBool();
              break;
            }
            // Tag 64 works out as (8 << 3) | 0, which is field number 8 with the varint wire type.
            case 64: {
              SupportVerify = input.ReadBool();
              break;
            }
          }
          }
        }

        /// <summary>
        /// One shared parser whose factory lambda builds a fresh empty instance for every parse, so
        /// parsed messages never share state.
        /// </summary>
        static readonly pb::MessageParser<OptionalNvmCommandSupport> _parser = new pb::MessageParser<OptionalNvmCommandSupport>(() => new OptionalNvmCommandSupport());
      }
      /// <summary>
      /// Indicates Fused Operation Support
      /// </summary>
      public sealed class FusedOperationSupport : pb::IMessage<FusedOperationSupport>
          , pb::IBufferMessage
          , pb::IMessage
          , global::System.IEquatable<FusedOperationSupport>
          , pb::IDeepCloneable<FusedOperationSupport>
      {
        /// <summary>
        /// Holds fields read from the wire that this class has no case for. It stays null until one
        /// arrives, which is why each use checks for null first.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;
        /// <summary>Field number for the "support_compare_write" field.</summary>
        public const int SupportCompareWriteFieldNumber = 1;
        /// <summary>
        /// Backing field for field number 1. At false it is left out of the encoding, size, hash
        /// and merge.
        /// </summary>
        private bool supportCompareWrite_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static pb::MessageParser<FusedOperationSupport> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
          // Looks up this message's schema at position 18 in the parent's list of nested message
          // types. That position has to stay in step with the order in which the parent schema
          // declares its nested messages.
          get { return global::Torritix.Serdes.Nvme.IdentifyControllerData.Descriptor.NestedTypes[18]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          // Exposes the static descriptor through the IMessage interface, so reflection code that
          // only holds an IMessage still finds this schema.
          get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public FusedOperationSupport() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public FusedOperationSupport(FusedOperationSupport other) : this() {
          // The bool is copied by value. The unknown field set is cloned instead of shared, so
          // changing the copy's unknown fields leaves the source untouched.
          supportCompareWrite_ = other.supportCompareWrite_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public FusedOperationSupport Clone() {
          // Deep copy through the copy constructor, as IDeepCloneable requires.
          return new FusedOperationSupport(this);
        }

        /// <summary>
        ///Bit 0 Compare and Write Fused Support: 0 – The controller does not support Fused Compare and Write commands. 1 – The controller supports Fused Compare and Write commands.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool SupportCompareWrite {
          get { return supportCompareWrite_; }
          set {
            supportCompareWrite_ = value;
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override bool Equals(object other) {
          // The "as" cast turns any other type, or null, into null, and the typed overload returns
          // false for null.
          return Equals(other as FusedOperationSupport);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Equals(FusedOperationSupport other) {
          // A null argument is never equal. Checking the same reference first skips the field
          // comparison when a message is compared with itself.
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (SupportCompareWrite != other.SupportCompareWrite) return false;
          // Uses the static object.Equals, so two null unknown field sets count as equal, while
          // exactly one null makes the messages unequal.
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override int GetHashCode() {
          int hash = 1;
          // Only non-default values feed the hash, to match Equals. Because true.GetHashCode() is
          // 1, a message with SupportCompareWrite set and no unknown fields hashes to 1 ^ 1 = 0,
          // while a default message stays at 1.
          if (SupportCompareWrite != false) hash ^= SupportCompareWrite.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override string ToString() {
          // Renders the message as diagnostic JSON for logs and debugging, not for parsing back.
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          // WriteRawMessage hands control to InternalWriteTo through IBufferMessage, so the field
          // writing lives in one place.
          output.WriteRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          // Under proto3 rules false is the default and is skipped. Tag 8 (field 1, varint) is
          // written only when the flag is true, followed by the one-byte bool.
          if (SupportCompareWrite != false) {
            output.WriteRawTag(8);
            output.WriteBool(SupportCompareWrite);
          }
          // Unknown fields are written after the known ones, which keeps data that a newer schema
          // may have sent.
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public int CalculateSize() {
          int size = 0;
          if (SupportCompareWrite != false) {
            // One byte for tag 8 plus one byte for the bool varint. Both values fit in a single
            // varint byte, so a true flag costs exactly 2 bytes and this must match
            // InternalWriteTo.
            size += 1 + 1;
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void MergeFrom(FusedOperationSupport other) {
          // Merging from null does nothing and does not throw.
          if (other == null) {
            return;
          }
          // Only a true value is copied, so merging can set the flag but never clear one that is
          // already true.
          if (other.SupportCompareWrite != false) {
            SupportCompareWrite = other.SupportCompareWrite;
          }
          // The other message's unknown fields are added to this one's. The result is reassigned
          // because this set may start as null.
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          // ReadRawMessage routes into InternalMergeFrom. Values already set here are overwritten
          // only by fields present in the input.
          input.ReadRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          // ReadTag returns 0 when the input ends, which stops the loop.
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
              break;
            // Tag 8 is field 1 with the varint wire type. The same field number arriving
            // length-delimited would have tag 10 and fall to the default branch.
            case 8: {
              SupportCompareWrite = input.ReadBool();
              break;
            }
          }
          }
        }

        /// <summary>
        /// Backs the static Parser property. Every parse starts from a new, empty
        /// FusedOperationSupport.
        /// </summary>
        static readonly pb::MessageParser<FusedOperationSupport> _parser = new pb::MessageParser<FusedOperationSupport>(() => new FusedOperationSupport());
      }
      /// <summary>
      /// Indicates Format NVM Attributes
      /// </summary>
      public sealed class FormatNvmAttributes : pb::IMessage<FormatNvmAttributes>
          , pb::IBufferMessage
          , pb::IMessage
          , global::System.IEquatable<FormatNvmAttributes>
          , pb::IDeepCloneable<FormatNvmAttributes>
      {
        /// <summary>
        /// Stays null until a field with an unmatched tag is read or merged in.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;
        /// <summary>Field number for the "format_all_namespaces" field.</summary>
        public const int FormatAllNamespacesFieldNumber = 1;
        /// <summary>
        /// The three bools map to field numbers 1, 2 and 3, and so to tags 8, 16 and 24.
        /// </summary>
        private bool formatAllNamespaces_;

        /// <summary>Field number for the "secure_erase_all_namespaces" field.</summary>
        public const int SecureEraseAllNamespacesFieldNumber = 2;
        private bool secureEraseAllNamespaces_;

        /// <summary>Field number for the "support_crypto_erase" field.</summary>
        public const int SupportCryptoEraseFieldNumber = 3;
        private bool supportCryptoErase_;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static pb::MessageParser<FormatNvmAttributes> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
          // Resolves this message's schema at position 19 among the parent's nested types,
          // directly after the one at position 18.
          get { return global::Torritix.Serdes.Nvme.IdentifyControllerData.Descriptor.NestedTypes[19]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public FormatNvmAttributes() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public FormatNvmAttributes(FormatNvmAttributes other) : this() {
          // All three flags are copied by value, and the unknown fields are cloned so that the two
          // instances stay independent.
          formatAllNamespaces_ = other.formatAllNamespaces_;
          secureEraseAllNamespaces_ = other.secureEraseAllNamespaces_;
          supportCryptoErase_ = other.supportCryptoErase_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public FormatNvmAttributes Clone() {
          return new FormatNvmAttributes(this);
        }

        /// <summary>
        ///bit 0 - The format ie applies to all namespaces: 0 – FNA is supported 1 – FNA is not supported
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool FormatAllNamespaces {
          get { return formatAllNamespaces_; }
          set {
            formatAllNamespaces_ = value;
          }
        }

        /// <summary>
        ///bit 1 - The erase operation, that is applied to all namespaces, is a cryptographic erase, not a user data erase. Is only valid if bit 0 of the FNA field is ‘0’h. 0h = FNA supports user data secure erase 1h = FNA supports cryptoerase secure erase
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool SecureEraseAllNamespaces {
          get { return secureEraseAllNamespaces_; }
          set {
            secureEraseAllNamespaces_ = value;
          }
        }

        /// <summary>
        ///bit 2 - CEg
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool SupportCryptoErase {
          get { return supportCryptoErase_; }
          set {
            supportCryptoErase_ = value;
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override bool Equals(object other) {
          return Equals(other as FormatNvmAttributes);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Equals(FormatNvmAttributes other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          // Fields are compared in declaration order, and the first difference returns false.
          if (FormatAllNamespaces != other.FormatAllNamespaces) return false;
          if (SecureEraseAllNamespaces != other.SecureEraseAllNamespaces) return false;
          if (SupportCryptoErase != other.SupportCryptoErase) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override int GetHashCode() {
          // Each true flag XORs in 1, so with no unknown fields the hash alternates. One true flag
          // gives 0, two give 1 and three give 0. Equal messages still hash equal, because Equals
          // compares the same fields.
          int hash = 1;
          if (FormatAllNamespaces != false) hash ^= FormatAllNamespaces.GetHashCode();
          if (SecureEraseAllNamespaces != false) hash ^= SecureEraseAllNamespaces.GetHashCode();
          if (SupportCryptoErase != false) hash ^= SupportCryptoErase.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          output.WriteRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          // Fields are written in ascending field number order: tag 8, then 16 (field 2), then 24
          // (field 3). Each is written only when true.
          if (FormatAllNamespaces != false) {
            output.WriteRawTag(8);
            output.WriteBool(FormatAllNamespaces);
          }
          if (SecureEraseAllNamespaces != false) {
            output.WriteRawTag(16);
            output.WriteBool(SecureEraseAllNamespaces);
          }
          if (SupportCryptoErase != false) {
            output.WriteRawTag(24);
            output.WriteBool(SupportCryptoErase);
          }
          // Unknown fields go last, after every known field, whatever order they arrived in.
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public int CalculateSize() {
          // Sum of the bytes that InternalWriteTo will emit. With all three flags true and no
          // unknown fields this is 2 + 2 + 2 = 6, and with none true it is 0.
          int size = 0;
          if (FormatAllNamespaces != false) {
            size += 1 + 1;
          }
          if (SecureEraseAllNamespaces != false) {
            size += 1 + 1;
          }
          if (SupportCryptoErase != false) {
            size += 1 + 1;
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void MergeFrom(FormatNvmAttributes other) {
          if (other == null) {
            return;
          }
          // Each flag is copied only when true in the source, so merging works like a bitwise OR
          // of the two messages' flags.
          if (other.FormatAllNamespaces != false) {
            FormatAllNamespaces = other.FormatAllNamespaces;
          }
          if (other.SecureEraseAllNamespaces != false) {
            SecureEraseAllNamespaces = other.SecureEraseAllNamespaces;
          }
          if (other.SupportCryptoErase != false) {
            SupportCryptoErase = other.SupportCryptoErase;
          }
          // Unknown fields of both messages are combined, not replaced.
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          input.ReadRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          // Loops until the end of the input, with ReadTag returning 0. Each branch reads exactly
          // one value, so the input position advances every turn.
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
              break;
            case 8: {
              FormatAllNamespaces = input.ReadBool();
              break;
            }
            // Tag 16 is (2 << 3) | 0, which is field 2 as a varint.
            case 16: {
              SecureEraseAllNamespaces = input.ReadBool();
              break;
            }
            case 24: {
              SupportCryptoErase = input.ReadBool();
              break;
            }
          }
          }
        }

        /// <summary>
        /// Shared parser whose factory gives each parse a new empty FormatNvmAttributes.
        /// </summary>
        static readonly pb::MessageParser<FormatNvmAttributes> _parser = new pb::MessageParser<FormatNvmAttributes>(() => new FormatNvmAttributes());
      }

      /// <summary>
      /// Indicates Volatile Write Cache status
      /// </summary>
      public sealed class VolatileWriteCache : pb::IMessage<VolatileWriteCache>
          , pb::IBufferMessage
          , pb::IMessage
          , global::System.IEquatable<VolatileWriteCache>
          , pb::IDeepCloneable<VolatileWriteCache>
      {
        /// <summary>
        /// Collects fields this class does not recognise. It is null while none have been seen.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;
        /// Field number for the "has_volatile_write_cache" field.
        public const int HasVolatileWriteCacheFieldNumber = 1;
        private bool hasVolatileWriteCache_;

        /// Field number for the "flush_behavior" field.
        public const int FlushBehaviorFieldNumber = 2;
        /// <summary>
        /// Field 2 is a signed 32-bit value sent as a varint. Zero is the default and is omitted,
        /// and a negative value takes ten bytes on the wire.
        /// </summary>
        private int flushBehavior_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static pb::MessageParser<VolatileWriteCache> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
          // Resolves this message's schema at position 20 among the parent's nested message types.
          get { return global::Torritix.Serdes.Nvme.IdentifyControllerData.Descriptor.NestedTypes[20]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public VolatileWriteCache() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public VolatileWriteCache(VolatileWriteCache other) : this() {
          // The bool and the int are both value types, so plain assignment already gives an
          // independent copy. Only the unknown fields need Clone.
          hasVolatileWriteCache_ = other.hasVolatileWriteCache_;
          flushBehavior_ = other.flushBehavior_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public VolatileWriteCache Clone() {
          return new VolatileWriteCache(this);
        }

        /// <summary>
        ///If set to '1', then the controller contains a volatile write cache. If cleared to '0', then the controller does not contain a volatile write cache.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool HasVolatileWriteCache {
          get { return hasVolatileWriteCache_; }
          set {
            hasVolatileWriteCache_ = value;
          }
        }

        /// <summary>
        ///If set to 11b for the Volatile Write Cache bit, then for any command the controller may process after a Flush command is received, Flush behavior is identical to and not distinguishable from Flush behavior when the Volatile Write Cache bit is cleared to 0b. If set to 01b for the Volatile Write Cache bit, then for any command the controller may process after a Flush command is received, Flush behavior is identical to and not distinguishable from Flush behavior when the Volatile Write Cache bit is set to 1b. If set to 00b or 10b for the Volatile Write Cache bit, then information is not provided for the behavior of the command following a Flush command. If the Volatile Write Cache bit is cleared to 0b, then the behavior is undefined. If the Volatile Write Cache bit is cleared to 0b, the host should not rely upon any specific behavior.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public int FlushBehavior {
          // Any int is accepted and stored as is. No range check is made here.
          get { return flushBehavior_; }
          set {
            flushBehavior_ = value;
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override bool Equals(object other) {
          return Equals(other as VolatileWriteCache);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Equals(VolatileWriteCache other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (HasVolatileWriteCache != other.HasVolatileWriteCache) return false;
          if (FlushBehavior != other.FlushBehavior) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override int GetHashCode() {
          int hash = 1;
          if (HasVolatileWriteCache != false) hash ^= HasVolatileWriteCache.GetHashCode();
          // Uses int.GetHashCode, which returns the value itself. With HasVolatileWriteCache false
          // and FlushBehavior 3, the hash is 1 ^ 3 = 2.
          if (FlushBehavior != 0) hash ^= FlushBehavior.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          output.WriteRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          if (HasVolatileWriteCache != false) {
            output.WriteRawTag(8);
            output.WriteBool(HasVolatileWriteCache);
          }
          // Written only when non-zero, with tag 16 (field 2) followed by the value encoded by
          // WriteInt32.
          if (FlushBehavior != 0) {
            output.WriteRawTag(16);
            output.WriteInt32(FlushBehavior);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public int CalculateSize() {
          int size = 0;
          if (HasVolatileWriteCache != false) {
            size += 1 + 1;
          }
          if (FlushBehavior != 0) {
            // Tag byte plus the varint length of the value. FlushBehavior 3 gives 1 + 1 = 2, 300
            // gives 1 + 2 = 3, and -1 gives 1 + 10 = 11.
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(FlushBehavior);
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void MergeFrom(VolatileWriteCache other) {
          if (other == null) {
            return;
          }
          if (other.HasVolatileWriteCache != false) {
            HasVolatileWriteCache = other.HasVolatileWriteCache;
          }
          // Only a non-zero source value replaces this one, so merging cannot reset FlushBehavior
          // back to 0.
          if (other.FlushBehavior != 0) {
            FlushBehavior = other.FlushBehavior;
          }
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          input.ReadRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
              break;
            case 8: {
              HasVolatileWriteCache = input.ReadBool();
              break;
            }
            case 16: {
              // ReadInt32 reads the varint and keeps the low 32 bits, matching the encoding used
              // by WriteInt32.
              FlushBehavior = input.ReadInt32();
              break;
            }
          }
          }
        }

        /// <summary>
        /// Static parser behind Parser, building a fresh VolatileWriteCache for each parse.
        /// </summary>
        static readonly pb::MessageParser<VolatileWriteCache> _parser = new pb::MessageParser<VolatileWriteCache>(() => new VolatileWriteCache());
      }
      /// <summary>
      /// Indicates Vendor Specific Configuration
      /// </summary>
      public sealed partial class NvmVendorSpecificCommandCfg : pb::IMessage<NvmVendorSpecificCommandCfg>
          , pb::IBufferMessage
          , pb::IMessage
          , global::System.IEquatable<NvmVendorSpecificCommandCfg>
          , pb::IDeepCloneable<NvmVendorSpecificCommandCfg>
      {
        /// <summary>
        /// Unknown fields for this message. They are null until unmatched tags are read or merged.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;
        /// <summary>Field number for the "all_compliant" field.</summary>
        public const int AllCompliantFieldNumber = 1;
        /// <summary>
        /// Backing bool for field number 1, false by default.
        /// </summary>
        private bool allCompliant_;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static pb::MessageParser<NvmVendorSpecificCommandCfg> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
          // Resolves this message's schema at position 21 among the parent's nested types. The
          // position must match the parent schema's declaration order.
          get { return global::Torritix.Serdes.Nvme.IdentifyControllerData.Descriptor.NestedTypes[21]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public NvmVendorSpecificCommandCfg() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public NvmVendorSpecificCommandCfg(NvmVendorSpecificCommandCfg other) : this() {
          // Copies the one known field by value and clones the unknown fields, so the new instance
          // shares no mutable state with the source.
          allCompliant_ = other.allCompliant_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }
      }
    }
  }
}
#endregion Messages
#endregion Designer generated code
