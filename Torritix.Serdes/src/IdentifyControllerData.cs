/*
 * Protocol Buffers message classes for two messages nested in IdentifyControllerData.Types.
 * ControllerAttributes holds ten boolean flags, and ReadRecoveryLevelsSupported holds sixteen
 * flags, Level0 through Level15. Each class encodes through InternalWriteTo, reached from WriteTo,
 * and decodes by merging from a coded stream. Only true flags are written, each as a varint tag
 * followed by a one-byte bool. CalculateSize must count exactly the bytes the write path emits.
 * Tags a class does not recognise are kept in _unknownFields, which takes part in writing, sizing,
 * equality, hashing and merging.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Torritix.Serdes {
namespace Nvme {
  #region Messages
  public sealed partial class IdentifyControllerData : pb::IMessage<IdentifyControllerData> {

    public static partial class Types {
      public sealed partial class ControllerAttributes : pb::IMessage<ControllerAttributes>, pb::IBufferMessage {
        /// <summary>
        /// Shared parser whose lambda builds a fresh, empty ControllerAttributes for each parse, so
        /// no flag values carry over from one parse to the next.
        /// </summary>
        private static readonly pb::MessageParser<ControllerAttributes> _parser = new pb::MessageParser<ControllerAttributes>(() => new ControllerAttributes());

        /// <summary>
        /// Compares every flag by value and then the unknown-field sets. A null argument gives
        /// false, and the same instance gives true before any field is read. The order of the
        /// checks only affects how soon a mismatch ends the scan, not the result.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Equals(ControllerAttributes other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (Support128BitHostId != other.Support128BitHostId) return false;
          if (SupportNonOperationalPowerStatePermissiveMode != other.SupportNonOperationalPowerStatePermissiveMode) return false;
          if (SupportNvmSets != other.SupportNvmSets) return false;
          if (SupportReadRecoveryLevels != other.SupportReadRecoveryLevels) return false;
          if (SupportEnduranceGroups != other.SupportEnduranceGroups) return false;
          if (SupportPredictableLatencyMode != other.SupportPredictableLatencyMode) return false;
          if (SupportTrafficBasedKeepAlive != other.SupportTrafficBasedKeepAlive) return false;
          if (SupportNamespaceGranularity != other.SupportNamespaceGranularity) return false;
          if (SupportSqAssociations != other.SupportSqAssociations) return false;
          if (SupportUuidList != other.SupportUuidList) return false;
          // Messages with identical flags are still unequal if their unknown-field sets differ by
          // Equals, so unrecognised input bytes affect equality.
          return Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Starts from a seed of 1 and XORs in the hash of each flag that is true. False flags are
        /// skipped, so a flag left at its default leaves the hash untouched. The unknown-field set
        /// contributes only when present. Messages equal by Equals produce the same hash because
        /// the same terms are combined.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override int GetHashCode() {
          int hash = 1;
          if (Support128BitHostId != false) hash ^= Support128BitHostId.GetHashCode();
          if (SupportNonOperationalPowerStatePermissiveMode != false) hash ^= SupportNonOperationalPowerStatePermissiveMode.GetHashCode();
          if (SupportNvmSets != false) hash ^= SupportNvmSets.GetHashCode();
          if (SupportReadRecoveryLevels != false) hash ^= SupportReadRecoveryLevels.GetHashCode();
          if (SupportEnduranceGroups != false) hash ^= SupportEnduranceGroups.GetHashCode();
          if (SupportPredictableLatencyMode != false) hash ^= SupportPredictableLatencyMode.GetHashCode();
          if (SupportTrafficBasedKeepAlive != false) hash ^= SupportTrafficBasedKeepAlive.GetHashCode();
          if (SupportNamespaceGranularity != false) hash ^= SupportNamespaceGranularity.GetHashCode();
          if (SupportSqAssociations != false) hash ^= SupportSqAssociations.GetHashCode();
          if (SupportUuidList != false) hash ^= SupportUuidList.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override string ToString() {
          // Renders the message through the library's diagnostic JSON formatter, for logs and
          // debugging output.
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        /// <summary>
        /// Routes the coded stream into the library's buffer-based writer, which calls back into
        /// InternalWriteTo below; the field-by-field logic lives only there.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          output.WriteRawMessage(this);
        }
        /// <summary>
        /// Writes each true flag as a one-byte tag followed by a bool, in ascending tag order. Each
        /// tag is the field number shifted left three bits, with wire type 0 (varint) in the low
        /// bits: 8 is field 1, 16 is field 2, and 80 is field 10. False flags emit nothing, so an
        /// all-false message with no unknown fields encodes to zero bytes.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          if (Support128BitHostId != false) {
            output.WriteRawTag(8);
            output.WriteBool(Support128BitHostId);
          }
          if (SupportNonOperationalPowerStatePermissiveMode != false) {
            output.WriteRawTag(16);
            output.WriteBool(SupportNonOperationalPowerStatePermissiveMode);
          }
          if (SupportNvmSets != false) {
            output.WriteRawTag(24);
            output.WriteBool(SupportNvmSets);
          }
          if (SupportReadRecoveryLevels != false) {
            output.WriteRawTag(32);
            output.WriteBool(SupportReadRecoveryLevels);
          }
          if (SupportEnduranceGroups != false) {
            output.WriteRawTag(40);
            output.WriteBool(SupportEnduranceGroups);
          }
          if (SupportPredictableLatencyMode != false) {
            output.WriteRawTag(48);
            output.WriteBool(SupportPredictableLatencyMode);
          }
          if (SupportTrafficBasedKeepAlive != false) {
            output.WriteRawTag(56);
            output.WriteBool(SupportTrafficBasedKeepAlive);
          }
          if (SupportNamespaceGranularity != false) {
            output.WriteRawTag(64);
            output.WriteBool(SupportNamespaceGranularity);
          }
          if (SupportSqAssociations != false) {
            output.WriteRawTag(72);
            output.WriteBool(SupportSqAssociations);
          }
          if (SupportUuidList != false) {
            output.WriteRawTag(80);
            output.WriteBool(SupportUuidList);
          }
          // Unrecognised fields captured during parsing are written after the known ones, so data
          // this class does not understand survives a parse-and-write round trip.
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        /// <summary>
        /// Returns the byte count InternalWriteTo will emit: 1 tag byte plus 1 bool byte for each
        /// true flag, plus the unknown fields. With three flags true and no unknown fields, the
        /// result is 3 * 2 = 6. Any change to the write path must be matched here.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public int CalculateSize() {
          int size = 0;
          if (Support128BitHostId != false) {
            size += 1 + 1;
          }
          if (SupportNonOperationalPowerStatePermissiveMode != false) {
            size += 1 + 1;
          }
          if (SupportNvmSets != false) {
            size += 1 + 1;
          }
          if (SupportReadRecoveryLevels != false) {
            size += 1 + 1;
          }
          if (SupportEnduranceGroups != false) {
            size += 1 + 1;
          }
          if (SupportPredictableLatencyMode != false) {
            size += 1 + 1;
          }
          if (SupportTrafficBasedKeepAlive != false) {
            size += 1 + 1;
          }
          if (SupportNamespaceGranularity != false) {
            size += 1 + 1;
          }
          if (SupportSqAssociations != false) {
            size += 1 + 1;
          }
          if (SupportUuidList != false) {
            size += 1 + 1;
          }
          // Unknown fields are sized by the set itself, since their tags and value lengths vary.
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        /// <summary>
        /// Copies only flags that are true in other, so merging can set a flag but never clear one.
        /// Each resulting flag is this OR other: if SupportNvmSets is true here and false in other,
        /// it stays true. A null other leaves this message unchanged.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void MergeFrom(ControllerAttributes other) {
          if (other == null) {
            return;
          }
          if (other.Support128BitHostId != false) {
            Support128BitHostId = other.Support128BitHostId;
          }
          if (other.SupportNonOperationalPowerStatePermissiveMode != false) {
            SupportNonOperationalPowerStatePermissiveMode = other.SupportNonOperationalPowerStatePermissiveMode;
          }
          if (other.SupportNvmSets != false) {
            SupportNvmSets = other.SupportNvmSets;
          }
          if (other.SupportReadRecoveryLevels != false) {
            SupportReadRecoveryLevels = other.SupportReadRecoveryLevels;
          }
          if (other.SupportEnduranceGroups != false) {
            SupportEnduranceGroups = other.SupportEnduranceGroups;
          }
          if (other.SupportPredictableLatencyMode != false) {
            SupportPredictableLatencyMode = other.SupportPredictableLatencyMode;
          }
          if (other.SupportTrafficBasedKeepAlive != false) {
            SupportTrafficBasedKeepAlive = other.SupportTrafficBasedKeepAlive;
          }
          if (other.SupportNamespaceGranularity != false) {
            SupportNamespaceGranularity = other.SupportNamespaceGranularity;
          }
          if (other.SupportSqAssociations != false) {
            SupportSqAssociations = other.SupportSqAssociations;
          }
          if (other.SupportUuidList != false) {
            SupportUuidList = other.SupportUuidList;
          }
          // The merge helper returns the combined unknown-field set, which is stored back because
          // _unknownFields may start out null.
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Parses from a coded stream by handing it to the buffer-based reader, which runs
        /// InternalMergeFrom. Values are merged into this instance rather than reset first.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          input.ReadRawMessage(this);
        }
        /// <summary>
        /// Reads tags until ReadTag returns 0, which marks the end of input. Each known tag sets
        /// its flag from the next varint, where nonzero means true. A repeated tag overwrites the
        /// earlier value, so the last occurrence wins. A known field number arriving with a
        /// different wire type produces a different tag, so it falls through to the unknown-field
        /// set.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
            // Tag 8 is field 1 with varint wire type, the same value InternalWriteTo emits for
            // this flag.
            if(tag == 8) {
              Support128BitHostId = input.ReadBool();
              continue;
            }
            if(tag == 16) {
              SupportNonOperationalPowerStatePermissiveMode = input.ReadBool();
              continue;
            }
            if(tag == 24) {
              SupportNvmSets = input.ReadBool();
              continue;
            }
            if(tag == 32) {
              SupportReadRecoveryLevels = input.ReadBool();
              continue;
            }
            if(tag == 40) {
              SupportEnduranceGroups = input.ReadBool();
              continue;
            }
            if(tag == 48) {
              SupportPredictableLatencyMode = input.ReadBool();
              continue;
            }
            if(tag == 56) {
              SupportTrafficBasedKeepAlive = input.ReadBool();
              continue;
            }
            if(tag == 64) {
              SupportNamespaceGranularity = input.ReadBool();
              continue;
            }
            if(tag == 72) {
              SupportSqAssociations = input.ReadBool();
              continue;
            }
            // Tag 80 is field 10, the highest tag this class recognises; any tag not matched above
            // reaches the unknown-field handling below.
            if(tag == 80) {
              SupportUuidList = input.ReadBool();
              continue;
            }
            // MergeFieldFrom consumes the unrecognised field's value along with its tag, so the
            // loop moves past data it does not understand instead of stalling, and the field is
            // kept for re-writing.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          }
        }

      }
      /// <summary>
      /// Read Recovery Levels Table
      /// </summary>
      public sealed partial class ReadRecoveryLevelsSupported : pb::IMessage<ReadRecoveryLevelsSupported>, pb::IBufferMessage {
        /// <summary>
        /// Holds input whose tags match none of the sixteen levels. It stays null until such a tag
        /// is read or merged in, and it is then written back, sized, compared and hashed alongside
        /// the known flags.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        /// <summary>
        /// Entry point for parsing a ReadRecoveryLevelsSupported from encoded input; it returns the
        /// shared static parser instance.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static pb::MessageParser<ReadRecoveryLevelsSupported> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
          // Looks up this type as entry 4 of the parent message's nested types, so the index
          // depends on the order in which nested messages are declared in the schema.
          get { return global::Torritix.Serdes.Nvme.IdentifyControllerData.Descriptor.NestedTypes[4]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          // Satisfies the non-generic IMessage interface by forwarding to the static descriptor,
          // so both access paths return the same object.
          get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public ReadRecoveryLevelsSupported() {
        }

        /// <summary>
        /// Copies all sixteen flags straight through the backing fields, bypassing the setters. It
        /// clones the unknown-field set so that the copy does not hold the source's set object.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public ReadRecoveryLevelsSupported(ReadRecoveryLevelsSupported other) : this() {
          level0_ = other.level0_;
          level1_ = other.level1_;
          level2_ = other.level2_;
          level3_ = other.level3_;
          level4_ = other.level4_;
          level5_ = other.level5_;
          level6_ = other.level6_;
          level7_ = other.level7_;
          level8_ = other.level8_;
          level9_ = other.level9_;
          level10_ = other.level10_;
          level11_ = other.level11_;
          level12_ = other.level12_;
          level13_ = other.level13_;
          level14_ = other.level14_;
          level15_ = other.level15_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        /// <summary>
        /// Copy through the copy constructor; the bools are value types, and the only
        /// reference-type state, the unknown-field set, is cloned there.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public ReadRecoveryLevelsSupported Clone() {
          return new ReadRecoveryLevelsSupported(this);
        }

        /// <summary>Field number for the "Level0" field.</summary>
        public const int Level0FieldNumber = 1;
        /// <summary>
        /// Backing field for field number 1. It defaults to false, which is also the value that is
        /// never written to the wire.
        /// </summary>
        private bool level0_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level0 {
          get { return level0_; }
          set {
            level0_ = value;
          }
        }

        /// <summary>Field number for the "Level1" field.</summary>
        public const int Level1FieldNumber = 2;
        /// <summary>
        /// Every level follows the same pattern: LevelN is field number N + 1 and is written with
        /// tag (N + 1) * 8, so Level1 is field 2 with tag 16.
        /// </summary>
        private bool level1_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level1 {
          get { return level1_; }
          set {
            level1_ = value;
          }
        }

        /// <summary>Field number for the "Level2" field.</summary>
        public const int Level2FieldNumber = 3;
        private bool level2_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level2 {
          get { return level2_; }
          set {
            level2_ = value;
          }
        }

        /// <summary>Field number for the "Level3" field.</summary>
        public const int Level3FieldNumber = 4;
        private bool level3_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level3 {
          get { return level3_; }
          set {
            level3_ = value;
          }
        }

        /// <summary>Field number for the "Level4" field.</summary>
        public const int Level4FieldNumber = 5;
        private bool level4_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level4 {
          get { return level4_; }
          set {
            level4_ = value;
          }
        }

        /// <summary>Field number for the "Level5" field.</summary>
        public const int Level5FieldNumber = 6;
        private bool level5_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level5 {
          get { return level5_; }
          set {
            level5_ = value;
          }
        }

        /// <summary>Field number for the "Level6" field.</summary>
        public const int Level6FieldNumber = 7;
        private bool level6_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level6 {
          get { return level6_; }
          set {
            level6_ = value;
          }
        }

        /// <summary>Field number for the "Level7" field.</summary>
        public const int Level7FieldNumber = 8;
        private bool level7_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level7 {
          get { return level7_; }
          set {
            level7_ = value;
          }
        }

        /// <summary>Field number for the "Level8" field.</summary>
        public const int Level8FieldNumber = 9;
        private bool level8_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level8 {
          get { return level8_; }
          set {
            level8_ = value;
          }
        }

        /// <summary>Field number for the "Level9" field.</summary>
        public const int Level9FieldNumber = 10;
        private bool level9_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level9 {
          get { return level9_; }
          set {
            level9_ = value;
          }
        }

        /// <summary>Field number for the "Level10" field.</summary>
        public const int Level10FieldNumber = 11;
        private bool level10_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level10 {
          get { return level10_; }
          set {
            level10_ = value;
          }
        }

        /// <summary>Field number for the "Level11" field.</summary>
        public const int Level11FieldNumber = 12;
        private bool level11_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level11 {
          get { return level11_; }
          set {
            level11_ = value;
          }
        }

        /// <summary>Field number for the "Level12" field.</summary>
        public const int Level12FieldNumber = 13;
        private bool level12_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level12 {
          get { return level12_; }
          set {
            level12_ = value;
          }
        }

        /// <summary>Field number for the "Level13" field.</summary>
        public const int Level13FieldNumber = 14;
        private bool level13_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level13 {
          get { return level13_; }
          set {
            level13_ = value;
          }
        }

        /// <summary>Field number for the "Level14" field.</summary>
        public const int Level14FieldNumber = 15;
        private bool level14_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level14 {
          get { return level14_; }
          set {
            level14_ = value;
          }
        }

        /// <summary>Field number for the "Level15" field.</summary>
        public const int Level15FieldNumber = 16;
        /// <summary>
        /// Level15 is field 16, the first field number whose tag, 16 * 8 = 128, does not fit in one
        /// varint byte. That is why its tag and size handling differ from the other fifteen levels.
        /// </summary>
        private bool level15_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Level15 {
          get { return level15_; }
          set {
            level15_ = value;
          }
        }

        /// <summary>
        /// An argument that is not a ReadRecoveryLevelsSupported, or is null, becomes null through
        /// the as-cast, and the typed overload then returns false.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override bool Equals(object other) {
          return Equals(other as ReadRecoveryLevelsSupported);
        }

        /// <summary>
        /// Compares all sixteen levels by value and then the unknown fields. Null is unequal, and
        /// the same reference short-circuits to true.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Equals(ReadRecoveryLevelsSupported other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (Level0 != other.Level0) return false;
          if (Level1 != other.Level1) return false;
          if (Level2 != other.Level2) return false;
          if (Level3 != other.Level3) return false;
          if (Level4 != other.Level4) return false;
          if (Level5 != other.Level5) return false;
          if (Level6 != other.Level6) return false;
          if (Level7 != other.Level7) return false;
          if (Level8 != other.Level8) return false;
          if (Level9 != other.Level9) return false;
          if (Level10 != other.Level10) return false;
          if (Level11 != other.Level11) return false;
          if (Level12 != other.Level12) return false;
          if (Level13 != other.Level13) return false;
          if (Level14 != other.Level14) return false;
          if (Level15 != other.Level15) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// XORs into a seed of 1 the hash of each true level, plus the unknown-field set when
        /// present. False levels are skipped, so a default level leaves the hash unchanged.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override int GetHashCode() {
          int hash = 1;
          if (Level0 != false) hash ^= Level0.GetHashCode();
          if (Level1 != false) hash ^= Level1.GetHashCode();
          if (Level2 != false) hash ^= Level2.GetHashCode();
          if (Level3 != false) hash ^= Level3.GetHashCode();
          if (Level4 != false) hash ^= Level4.GetHashCode();
          if (Level5 != false) hash ^= Level5.GetHashCode();
          if (Level6 != false) hash ^= Level6.GetHashCode();
          if (Level7 != false) hash ^= Level7.GetHashCode();
          if (Level8 != false) hash ^= Level8.GetHashCode();
          if (Level9 != false) hash ^= Level9.GetHashCode();
          if (Level10 != false) hash ^= Level10.GetHashCode();
          if (Level11 != false) hash ^= Level11.GetHashCode();
          if (Level12 != false) hash ^= Level12.GetHashCode();
          if (Level13 != false) hash ^= Level13.GetHashCode();
          if (Level14 != false) hash ^= Level14.GetHashCode();
          if (Level15 != false) hash ^= Level15.GetHashCode();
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

        /// <summary>
        /// Same delegation as in ControllerAttributes: the stream writer calls back into
        /// InternalWriteTo.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          output.WriteRawMessage(this);
        }
        /// <summary>
        /// Writes true levels in field order with tag (level + 1) * 8: Level0 uses 8, Level9 uses
        /// 80, and Level14 uses 120. All of these are below 128, so each fits in a single varint
        /// byte.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          if (Level0 != false) {
            output.WriteRawTag(8);
            output.WriteBool(Level0);
          }
          if (Level1 != false) {
            output.WriteRawTag(16);
            output.WriteBool(Level1);
          }
          if (Level2 != false) {
            output.WriteRawTag(24);
            output.WriteBool(Level2);
          }
          if (Level3 != false) {
            output.WriteRawTag(32);
            output.WriteBool(Level3);
          }
          if (Level4 != false) {
            output.WriteRawTag(40);
            output.WriteBool(Level4);
          }
          if (Level5 != false) {
            output.WriteRawTag(48);
            output.WriteBool(Level5);
          }
          if (Level6 != false) {
            output.WriteRawTag(56);
            output.WriteBool(Level6);
          }
          if (Level7 != false) {
            output.WriteRawTag(64);
            output.WriteBool(Level7);
          }
          if (Level8 != false) {
            output.WriteRawTag(72);
            output.WriteBool(Level8);
          }
          if (Level9 != false) {
            output.WriteRawTag(80);
            output.WriteBool(Level9);
          }
          if (Level10 != false) {
            output.WriteRawTag(88);
            output.WriteBool(Level10);
          }
          if (Level11 != false) {
            output.WriteRawTag(96);
            output.WriteBool(Level11);
          }
          if (Level12 != false) {
            output.WriteRawTag(104);
            output.WriteBool(Level12);
          }
          if (Level13 != false) {
            output.WriteRawTag(112);
            output.WriteBool(Level13);
          }
          if (Level14 != false) {
            output.WriteRawTag(120);
            output.WriteBool(Level14);
          }
          if (Level15 != false) {
            // As a varint, tag 128 takes two bytes. The low seven bits (0) with the continuation
            // bit set give the byte 128, and the remaining bits give 1, hence the pair (128, 1).
            output.WriteRawTag(128, 1);
            output.WriteBool(Level15);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        /// <summary>
        /// Counts 2 bytes for each true level from Level0 to Level14, 3 for Level15, plus the
        /// unknown fields. For example, Level0, Level5 and Level15 true gives 2 + 2 + 3 = 7. This
        /// must agree with InternalWriteTo byte for byte.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public int CalculateSize() {
          int size = 0;
          if (Level0 != false) {
            size += 1 + 1;
          }
          if (Level1 != false) {
            size += 1 + 1;
          }
          if (Level2 != false) {
            size += 1 + 1;
          }
          if (Level3 != false) {
            size += 1 + 1;
          }
          if (Level4 != false) {
            size += 1 + 1;
          }
          if (Level5 != false) {
            size += 1 + 1;
          }
          if (Level6 != false) {
            size += 1 + 1;
          }
          if (Level7 != false) {
            size += 1 + 1;
          }
          if (Level8 != false) {
            size += 1 + 1;
          }
          if (Level9 != false) {
            size += 1 + 1;
          }
          if (Level10 != false) {
            size += 1 + 1;
          }
          if (Level11 != false) {
            size += 1 + 1;
          }
          if (Level12 != false) {
            size += 1 + 1;
          }
          if (Level13 != false) {
            size += 1 + 1;
          }
          if (Level14 != false) {
            size += 1 + 1;
          }
          if (Level15 != false) {
            // Two tag bytes for field 16 plus one bool byte, matching the (128, 1) tag written in
            // InternalWriteTo.
            size += 2 + 1;
          }
          // Unknown fields report their own size because their tags and lengths are not fixed.
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        /// <summary>
        /// Per-level OR merge: a true level in other turns this level on, and a false one leaves it
        /// as it is, so merging never clears a level. A null other does nothing. Unknown fields
        /// from both sides are combined and stored back, because this side may still be null.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void MergeFrom(ReadRecoveryLevelsSupported other) {
          if (other == null) {
            return;
          }
          if (other.Level0 != false) {
            Level0 = other.Level0;
          }
          if (other.Level1 != false) {
            Level1 = other.Level1;
          }
          if (other.Level2 != false) {
            Level2 = other.Level2;
          }
          if (other.Level3 != false) {
            Level3 = other.Level3;
          }
          if (other.Level4 != false) {
            Level4 = other.Level4;
          }
          if (other.Level5 != false) {
            Level5 = other.Level5;
          }
          if (other.Level6 != false) {
            Level6 = other.Level6;
          }
          if (other.Level7 != false) {
            Level7 = other.Level7;
          }
          if (other.Level8 != false) {
            Level8 = other.Level8;
          }
          if (other.Level9 != false) {
            Level9 = other.Level9;
          }
          if (other.Level10 != false) {
            Level10 = other.Level10;
          }
          if (other.Level11 != false) {
            Level11 = other.Level11;
          }
          if (other.Level12 != false) {
            Level12 = other.Level12;
          }
          if (other.Level13 != false) {
            Level13 = other.Level13;
          }
          if (other.Level14 != false) {
            Level14 = other.Level14;
          }
          if (other.Level15 != false) {
            Level15 = other.Level15;
          }
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Hands the stream to the library's buffer-based reader, which merges decoded values into
        /// this instance instead of replacing it.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          input.ReadRawMessage(this);
        }

      }

    }

  }
  #endregion
}
}
#endregion Designer generated code
