#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Torritix.Serdes.Nvme {
#region Messages
#pragma warning disable 1591
    public sealed partial class PersistentEvent : pb::IMessage<PersistentEvent>
        , pb::IBufferMessage
    {
        /// <summary>
        /// One static parser is shared by all callers; its factory creates an empty
        /// PersistentEvent, which the library then fills through InternalMergeFrom. For example,
        /// Parser.ParseFrom(bytes) returns a new instance, so parsing never touches an existing
        /// object.
        /// </summary>
        private static readonly pb::MessageParser<PersistentEvent> _parser = new pb::MessageParser<PersistentEvent>(() => new PersistentEvent());
        /// <summary>
        /// Collects fields whose tags match no case in InternalMergeFrom. It stays null until such
        /// a field is read, and Equals, GetHashCode, InternalWriteTo and CalculateSize all treat
        /// null as "no extra fields".
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        /// <summary>
        /// The usual entry point for decoding a PersistentEvent from bytes or a stream without
        /// building an instance first.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static pb::MessageParser<PersistentEvent> Parser { get { return _parser; } }

        /// <summary>
        /// Resolves to the first message type of the file descriptor held by
        /// PersistentEventReflection. The nested message descriptors below are looked up by
        /// position inside this one, so their indices depend on declaration order in the schema.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
            get { return global::Torritix.Serdes.Nvme.PersistentEventReflection.Descriptor.MessageTypes[0]; }
        }

        /// <summary>
        /// The explicit IMessage implementation returns the same static descriptor, so reflection
        /// through the interface and static access see one object.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
            get { return Descriptor; }
        }

        /// <summary>
        /// Creates an event with no oneof case set (EventCase is None) and no unknown fields, then
        /// runs the OnConstruction hook.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public PersistentEvent() {
            OnConstruction();
        }

        /// <summary>
        /// A hook for another part of this partial class; when no part implements it, the calls in
        /// the constructors do nothing.
        /// </summary>
        partial void OnConstruction();

        /// <summary>
        /// The copy constructor chains to the default constructor, so OnConstruction runs before
        /// any field is copied. Only the active oneof member is cloned, and it is assigned through
        /// its property, which also sets eventCase_; when other.EventCase is None, no case matches
        /// and the copy stays empty.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public PersistentEvent(PersistentEvent other) : this() {
            // Each branch calls Clone on the nested message, so the copy and the source never
            // share a mutable event body.
            switch (other.EventCase) {
              case EventOneofCase.HealthSnapshotEvent:
                HealthSnapshotEvent = other.HealthSnapshotEvent.Clone();
                break;
              case EventOneofCase.FirmwarecommitEvent:
                FirmwarecommitEvent = other.FirmwarecommitEvent.Clone();
                break;
              case EventOneofCase.TimestampChangeEvent:
                TimestampChangeEvent = other.TimestampChangeEvent.Clone();
                break;
              case EventOneofCase.PowerOnOrResetEvent:
                PowerOnOrResetEvent = other.PowerOnOrResetEvent.Clone();
                break;
              case EventOneofCase.NvmHardwareErrorEvent:
                NvmHardwareErrorEvent = other.NvmHardwareErrorEvent.Clone();
                break;
            }

            // Unknown fields are cloned as well, so the copy writes the same unrecognised bytes
            // that the source would.
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        /// <summary>
        /// Clone returns an independent copy through the copy constructor; changes to the copy's
        /// nested event do not reach the original.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public PersistentEvent Clone() {
            return new PersistentEvent(this);
        }

        /// <summary>Field number for the "health_snapshot_event" field.</summary>
        public const int HealthSnapshotEventFieldNumber = 1;
        /// <summary>
        /// The getter returns the stored object only while the case says HealthSnapshotEvent, and
        /// null otherwise. The cast holds because every setter pairs the object's type with its
        /// case. Setting a non-null value replaces whatever event was there. Setting null clears
        /// the oneof whatever it held: with a TimestampChangeEvent set, assigning
        /// HealthSnapshotEvent = null leaves EventCase at None and drops the timestamp event.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public global::Torritix.Serdes.Nvme.PersistentEvent.Types.HealthSnapshotEvent HealthSnapshotEvent {
          get { return eventCase_ == EventOneofCase.HealthSnapshotEvent ? (global::Torritix.Serdes.Nvme.PersistentEvent.Types.HealthSnapshotEvent) event_ : null; }
          set {
            event_ = value;
            eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.HealthSnapshotEvent;
          }
        }

        /// <summary>Field number for the "firmwarecommit_event" field.</summary>
        public const int FirmwarecommitEventFieldNumber = 2;
        /// <summary>
        /// Same oneof pattern as the health snapshot property: the getter is non-null only under
        /// the FirmwarecommitEvent case, and the setter switches the whole oneof to this member, or
        /// to None for a null value. The property name spells "Firmwarecommit" while its type is
        /// FirmwareCommitEvent, so searches must cover both spellings.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public global::Torritix.Serdes.Nvme.PersistentEvent.Types.FirmwareCommitEvent FirmwarecommitEvent {
          get { return eventCase_ == EventOneofCase.FirmwarecommitEvent ? (global::Torritix.Serdes.Nvme.PersistentEvent.Types.FirmwareCommitEvent) event_ : null; }
          set {
            event_ = value;
            eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.FirmwarecommitEvent;
          }
        }

        /// <summary>Field number for the "timestamp_change_event" field.</summary>
        public const int TimestampChangeEventFieldNumber = 3;
        /// <summary>
        /// Oneof member for the timestamp change body. Assigning it evicts any other event body,
        /// because all five members share the single event_ slot.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public global::Torritix.Serdes.Nvme.PersistentEvent.Types.TimestampChangeEvent TimestampChangeEvent {
          get { return eventCase_ == EventOneofCase.TimestampChangeEvent ? (global::Torritix.Serdes.Nvme.PersistentEvent.Types.TimestampChangeEvent) event_ : null; }
          set {
            event_ = value;
            eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.TimestampChangeEvent;
          }
        }

        /// <summary>Field number for the "power_on_or_reset_event" field.</summary>
        public const int PowerOnOrResetEventFieldNumber = 4;
        /// <summary>
        /// Oneof member for the power-on or reset body. As with the others, the getter returns null
        /// for any other active case, which lets Equals compare all five getters directly.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent PowerOnOrResetEvent {
          get { return eventCase_ == EventOneofCase.PowerOnOrResetEvent ? (global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent) event_ : null; }
          set {
            event_ = value;
            eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.PowerOnOrResetEvent;
          }
        }

        /// <summary>Field number for the "nvm_hardware_error_event" field.</summary>
        public const int NvmHardwareErrorEventFieldNumber = 5;
        /// <summary>
        /// Oneof member for the NVM hardware error body, with field number 5 on the wire. A null
        /// assignment clears the oneof even when a different member is active.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent NvmHardwareErrorEvent {
          get { return eventCase_ == EventOneofCase.NvmHardwareErrorEvent ? (global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent) event_ : null; }
          set {
            event_ = value;
            eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.NvmHardwareErrorEvent;
          }
        }

        /// <summary>
        /// The single storage slot for whichever event body is active. It holds meaning only
        /// together with eventCase_, and code reads it only through a property whose getter checks
        /// that case first.
        /// </summary>
        private object event_;
        /// <summary>Enum of possible cases for the "event" oneof.</summary>
        public enum EventOneofCase {
          None = 0,
          HealthSnapshotEvent = 1,
          FirmwarecommitEvent = 2,
          TimestampChangeEvent = 3,
          PowerOnOrResetEvent = 4,
          NvmHardwareErrorEvent = 5,
        }
        /// <summary>
        /// Starts at None, so a new or cleared message writes no event field at all, and
        /// CalculateSize reports 0 for it when there are no unknown fields.
        /// </summary>
        private EventOneofCase eventCase_ = EventOneofCase.None;
        /// <summary>
        /// Read-only view of the active case. It changes only through the five setters, ClearEvent,
        /// MergeFrom and parsing. Callers should switch on it instead of testing each getter for
        /// null.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public EventOneofCase EventCase {
          get { return eventCase_; }
        }

        /// <summary>
        /// Resets both the case and the slot together; the cleared body object is no longer
        /// referenced by this message.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void ClearEvent() {
          eventCase_ = EventOneofCase.None;
          event_ = null;
        }

        /// <summary>
        /// Any object that is not a PersistentEvent becomes null through the "as" cast and so
        /// compares unequal.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override bool Equals(object other) {
          return Equals(other as PersistentEvent);
        }

        /// <summary>
        /// Two events are equal when their active bodies are equal by value, their cases match and
        /// their unknown fields match. Because inactive getters return null, and
        /// object.Equals(null, null) is true, only the active member decides the result; the nested
        /// Equals methods then compare field by field.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public bool Equals(PersistentEvent other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (!object.Equals(HealthSnapshotEvent, other.HealthSnapshotEvent)) return false;
          if (!object.Equals(FirmwarecommitEvent, other.FirmwarecommitEvent)) return false;
          if (!object.Equals(TimestampChangeEvent, other.TimestampChangeEvent)) return false;
          if (!object.Equals(PowerOnOrResetEvent, other.PowerOnOrResetEvent)) return false;
          if (!object.Equals(NvmHardwareErrorEvent, other.NvmHardwareErrorEvent)) return false;
          // The case comparison separates two messages in different states even when both getter
          // sets come out null for the same member, so the oneof state itself is part of equality.
          if (EventCase != other.EventCase) return false;
          // The static Equals treats two null unknown sets as equal and a null set against a
          // non-null one as unequal.
          return Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Starts from 1 and XORs in the active body's hash and the case number. For an empty event
        /// the result is 1 ^ 0 = 1; with a health snapshot whose hash is h, the result is 1 ^ h ^ 1
        /// = h. Equal messages therefore get equal hashes, matching Equals.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override int GetHashCode() {
          int hash = 1;
          if (eventCase_ == EventOneofCase.HealthSnapshotEvent) hash ^= HealthSnapshotEvent.GetHashCode();
          if (eventCase_ == EventOneofCase.FirmwarecommitEvent) hash ^= FirmwarecommitEvent.GetHashCode();
          if (eventCase_ == EventOneofCase.TimestampChangeEvent) hash ^= TimestampChangeEvent.GetHashCode();
          if (eventCase_ == EventOneofCase.PowerOnOrResetEvent) hash ^= PowerOnOrResetEvent.GetHashCode();
          if (eventCase_ == EventOneofCase.NvmHardwareErrorEvent) hash ^= NvmHardwareErrorEvent.GetHashCode();
          hash ^= (int) eventCase_;
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        /// <summary>
        /// Produces JSON text through the library's diagnostic formatter, which is meant for logs
        /// and debugging and not as a stored format.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        /// <summary>
        /// Hands this message to the stream, which drives serialization through InternalWriteTo
        /// below.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          output.WriteRawMessage(this);
        }
        /// <summary>
        /// Writes at most one event body, because eventCase_ holds a single value, followed by any
        /// unknown fields. Each tag byte is (field number &lt;&lt; 3) | wire type, and wire type 2
        /// marks length-delimited data, so field 1 gives (1 &lt;&lt; 3) | 2 = 10.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          if (eventCase_ == EventOneofCase.HealthSnapshotEvent) {
            output.WriteRawTag(10);
            // WriteMessage writes the nested message's length as a varint and then its bytes;
            // CalculateSize counts this prefix through ComputeMessageSize.
            output.WriteMessage(HealthSnapshotEvent);
          }
          if (eventCase_ == EventOneofCase.FirmwarecommitEvent) {
            // Tag 18 is (2 << 3) | 2: field 2, length-delimited.
            output.WriteRawTag(18);
            output.WriteMessage(FirmwarecommitEvent);
          }
          if (eventCase_ == EventOneofCase.TimestampChangeEvent) {
            // Tag 26 is (3 << 3) | 2: field 3, length-delimited.
            output.WriteRawTag(26);
            output.WriteMessage(TimestampChangeEvent);
          }
          if (eventCase_ == EventOneofCase.PowerOnOrResetEvent) {
            // Tag 34 is (4 << 3) | 2: field 4, length-delimited.
            output.WriteRawTag(34);
            output.WriteMessage(PowerOnOrResetEvent);
          }
          if (eventCase_ == EventOneofCase.NvmHardwareErrorEvent) {
            // Tag 42 is (5 << 3) | 2: field 5, length-delimited.
            output.WriteRawTag(42);
            output.WriteMessage(NvmHardwareErrorEvent);
          }
          // Unknown fields are written after the known ones, so bytes this code could not
          // interpret survive a parse and rewrite cycle, though they may move to the end of the
          // message.
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        /// <summary>
        /// Must agree byte for byte with InternalWriteTo, because the library sizes buffers and
        /// length prefixes from it. The leading 1 is the one-byte tag, and ComputeMessageSize
        /// covers the length prefix plus the body. For example, an empty nested body costs 1 (tag)
        /// + 1 (length 0) = 2 bytes.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public int CalculateSize() {
          int size = 0;
          if (eventCase_ == EventOneofCase.HealthSnapshotEvent) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(HealthSnapshotEvent);
          }
          if (eventCase_ == EventOneofCase.FirmwarecommitEvent) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(FirmwarecommitEvent);
          }
          if (eventCase_ == EventOneofCase.TimestampChangeEvent) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(TimestampChangeEvent);
          }
          if (eventCase_ == EventOneofCase.PowerOnOrResetEvent) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(PowerOnOrResetEvent);
          }
          if (eventCase_ == EventOneofCase.NvmHardwareErrorEvent) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(NvmHardwareErrorEvent);
          }
          // Unknown fields add their own encoded size, which InternalWriteTo reproduces when it
          // writes them back.
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        /// <summary>
        /// A null source is ignored. When the source has an event, the same member on this side is
        /// merged field by field, and a new instance is created when this side holds a different
        /// case or none. If the source's case is None, this message's event is left unchanged.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void MergeFrom(PersistentEvent other) {
          if (other == null) {
            return;
          }
          switch (other.EventCase) {
            case EventOneofCase.HealthSnapshotEvent:
              // The getter returns null both when nothing is set and when another case is active,
              // so in the second situation the new instance replaces the other body; a health
              // snapshot merged into a message holding a firmware commit leaves only the health
              // snapshot.
              if (HealthSnapshotEvent == null) {
                HealthSnapshotEvent = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.HealthSnapshotEvent();
              }
              // The nested MergeFrom overlays the source's set fields onto the existing body, so a
              // field that is set here but unset in the source keeps its value.
              HealthSnapshotEvent.MergeFrom(other.HealthSnapshotEvent);
              break;
            case EventOneofCase.FirmwarecommitEvent:
              if (FirmwarecommitEvent == null) {
                FirmwarecommitEvent = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.FirmwareCommitEvent();
              }
              FirmwarecommitEvent.MergeFrom(other.FirmwarecommitEvent);
              break;
            case EventOneofCase.TimestampChangeEvent:
              if (TimestampChangeEvent == null) {
                TimestampChangeEvent = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.TimestampChangeEvent();
              }
              TimestampChangeEvent.MergeFrom(other.TimestampChangeEvent);
              break;
            case EventOneofCase.PowerOnOrResetEvent:
              if (PowerOnOrResetEvent == null) {
                PowerOnOrResetEvent = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent();
              }
              PowerOnOrResetEvent.MergeFrom(other.PowerOnOrResetEvent);
              break;
            case EventOneofCase.NvmHardwareErrorEvent:
              if (NvmHardwareErrorEvent == null) {
                NvmHardwareErrorEvent = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent();
              }
              NvmHardwareErrorEvent.MergeFrom(other.NvmHardwareErrorEvent);
              break;
          }

          // Unknown fields from both messages are combined; this message's set may be created here
          // if it was null.
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Hands parsing to the stream, which calls InternalMergeFrom below. Fields read are merged
        /// into this instance; they do not replace it wholesale.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          input.ReadRawMessage(this);
        }
        /// <summary>
        /// Reads tags until ReadTag returns 0, which marks the end of this message's data. The
        /// default branch is listed first, but a switch picks the matching case wherever it
        /// appears, so only unrecognised tags reach it.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
              default:
                // Keeps the unrecognised field, including its payload, so it can be written back
                // later.
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                break;
              // Builds a fresh body, first copying in the existing one when this member is already
              // active, then reads the wire data on top and assigns it, which also sets the case.
              // Two occurrences of field 1 therefore merge into one body, while a later field 2
              // replaces it entirely: the last oneof member on the wire wins.
              case 10: {
                global::Torritix.Serdes.Nvme.PersistentEvent.Types.HealthSnapshotEvent subBuilder = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.HealthSnapshotEvent();
                if (eventCase_ == EventOneofCase.HealthSnapshotEvent) {
                  subBuilder.MergeFrom(HealthSnapshotEvent);
                }
                // ReadMessage reads the length prefix and parses exactly that many bytes into the
                // new body.
                input.ReadMessage(subBuilder);
                // The assignment goes through the property so eventCase_ follows; assigning event_
                // directly would leave a stale case.
                HealthSnapshotEvent = subBuilder;
                break;
              }
              // Field 2 (firmware commit) follows the same read, merge and assign steps as field
              // 1, replacing any other active member.
              case 18: {
                global::Torritix.Serdes.Nvme.PersistentEvent.Types.FirmwareCommitEvent subBuilder = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.FirmwareCommitEvent();
                if (eventCase_ == EventOneofCase.FirmwarecommitEvent) {
                  subBuilder.MergeFrom(FirmwarecommitEvent);
                }
                input.ReadMessage(subBuilder);
                FirmwarecommitEvent = subBuilder;
                break;
              }
              // Field 3 (timestamp change) follows the same read, merge and assign steps.
              case 26: {
                global::Torritix.Serdes.Nvme.PersistentEvent.Types.TimestampChangeEvent subBuilder = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.TimestampChangeEvent();
                if (eventCase_ == EventOneofCase.TimestampChangeEvent) {
                  subBuilder.MergeFrom(TimestampChangeEvent);
                }
                input.ReadMessage(subBuilder);
                TimestampChangeEvent = subBuilder;
                break;
              }
              // Field 4 (power-on or reset) follows the same read, merge and assign steps.
              case 34: {
                global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent subBuilder = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent();
                if (eventCase_ == EventOneofCase.PowerOnOrResetEvent) {
                  subBuilder.MergeFrom(PowerOnOrResetEvent);
                }
                input.ReadMessage(subBuilder);
                PowerOnOrResetEvent = subBuilder;
                break;
              }
              // Field 5 (NVM hardware error) follows the same read, merge and assign steps.
              case 42: {
                global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent subBuilder = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent();
                if (eventCase_ == EventOneofCase.NvmHardwareErrorEvent) {
                  subBuilder.MergeFrom(NvmHardwareErrorEvent);
                }
                input.ReadMessage(subBuilder);
                NvmHardwareErrorEvent = subBuilder;
                break;
              }
            }
          }
        }

        #region Nested types
        /// <summary>Container for nested types declared in the PersistentEvent message type.</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
        public static partial class Types {
          /// <summary>
          /// Event type codes carried in Header.EventType. OriginalName keeps the schema's names so
          /// the JSON formatter can emit them. Parsing casts the wire integer to this enum without
          /// checking it, so a value outside the listed members can still be stored.
          /// </summary>
          public enum PersistentEventType {
            /// <summary>
            /// Zero is the default; Header never writes it, so a header whose EventType is Unknown
            /// encodes no event_type field.
            /// </summary>
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_UNKNOWN")] Unknown = 0,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_HEALTH_SNAPSHOT")] HealthSnapshot = 1,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_FIRMWARE_COMMIT")] FirmwareCommit = 2,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_TIMESTAMP_CHANGE")] TimestampChange = 3,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_POWER_ON_OR_RESET")] PowerOnOrReset = 4,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_NVM_HARDWARE_ERROR")] NvmHardwareError = 5,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_CHANGE_NAMESPACE")] ChangeNamespace = 6,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_FORMAT_NVM_START")] FormatNvmStart = 7,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_FORMAT_NVM_COMPLETION")] FormatNvmCompletion = 8,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_SANITIZE_START")] SanitizeStart = 9,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_SANITIZE_COMPLETION")] SanitizeCompletion = 10,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_SET_FEATURE")] SetFeature = 11,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_TELEMETRY_LOG_CREATED")] TelemetryLogCreated = 12,
            [pbr::OriginalName("PERSISTENT_EVENT_TYPE_THERMAL_EXCURSION")] ThermalExcursion = 13,
          }

          #region Messages
          public sealed partial class Header : pb::IMessage<Header>
              , pb::IBufferMessage
          {
            /// <summary>
            /// Static parser for headers; nested bodies do not use it when reading, because they
            /// create a Header and call ReadMessage on it instead.
            /// </summary>
            private static readonly pb::MessageParser<Header> _parser = new pb::MessageParser<Header>(() => new Header());
            private pb::UnknownFieldSet _unknownFields;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static pb::MessageParser<Header> Parser { get { return _parser; } }

            /// <summary>
            /// First nested type of PersistentEvent's descriptor; this index has to match where
            /// Header sits in the schema.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static pbr::MessageDescriptor Descriptor {
              get { return global::Torritix.Serdes.Nvme.PersistentEvent.Descriptor.NestedTypes[0]; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            pbr::MessageDescriptor pb::IMessage.Descriptor {
              get { return Descriptor; }
            }

            /// <summary>
            /// Starts with every scalar at zero or Unknown and the timestamp null, which encodes to
            /// zero bytes.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public Header() {
              OnConstruction();
            }

            partial void OnConstruction();

            /// <summary>
            /// Scalars and the enum are copied by value; only the Timestamp needs a Clone, and a
            /// null timestamp stays null so "unset" carries over.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public Header(Header other) : this() {
              eventType_ = other.eventType_;
              eventTypeRevision_ = other.eventTypeRevision_;
              eventHeaderLength_ = other.eventHeaderLength_;
              controllerIdentifier_ = other.controllerIdentifier_;
              eventTimestamp_ = other.eventTimestamp_ != null ? other.eventTimestamp_.Clone() : null;
              vendorSpecificInfoLength_ = other.vendorSpecificInfoLength_;
              eventLength_ = other.eventLength_;
              _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
            }

            /// <summary>
            /// Independent copy; changing the copy's EventTimestamp does not touch the original's.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public Header Clone() {
              return new Header(this);
            }

            /// <summary>Field number for the "event_type" field.</summary>
            public const int EventTypeFieldNumber = 1;
            /// <summary>
            /// Defaults to Unknown (0), the value that InternalWriteTo and MergeFrom treat as
            /// unset.
            /// </summary>
            private global::Torritix.Serdes.Nvme.PersistentEvent.Types.PersistentEventType eventType_ = global::Torritix.Serdes.Nvme.PersistentEvent.Types.PersistentEventType.Unknown;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public global::Torritix.Serdes.Nvme.PersistentEvent.Types.PersistentEventType EventType {
              get { return eventType_; }
              set {
                eventType_ = value;
              }
            }

            /// <summary>Field number for the "event_type_revision" field.</summary>
            public const int EventTypeRevisionFieldNumber = 2;
            /// <summary>
            /// Plain int with 0 meaning unset: zero is never written, and MergeFrom never copies a
            /// zero over an existing value.
            /// </summary>
            private int eventTypeRevision_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int EventTypeRevision {
              get { return eventTypeRevision_; }
              set {
                eventTypeRevision_ = value;
              }
            }

            /// <summary>Field number for the "event_header_length" field.</summary>
            public const int EventHeaderLengthFieldNumber = 3;
            /// <summary>
            /// Same zero-means-unset rule as the other int fields; any int, including a negative
            /// one, is accepted without checks.
            /// </summary>
            private int eventHeaderLength_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int EventHeaderLength {
              get { return eventHeaderLength_; }
              set {
                eventHeaderLength_ = value;
              }
            }

            /// <summary>Field number for the "controller_identifier" field.</summary>
            public const int ControllerIdentifierFieldNumber = 5;
            /// <summary>
            /// Field number 5, so its tag is (5 &lt;&lt; 3) | 0 = 40, a varint.
            /// </summary>
            private int controllerIdentifier_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int ControllerIdentifier {
              get { return controllerIdentifier_; }
              set {
                controllerIdentifier_ = value;
              }
            }

            /// <summary>Field number for the "event_timestamp" field.</summary>
            public const int EventTimestampFieldNumber = 6;
            /// <summary>
            /// Null means the timestamp is absent, which differs from a Timestamp holding zero
            /// seconds: only a non-null value is written, hashed or merged.
            /// </summary>
            private global::Google.Protobuf.WellKnownTypes.Timestamp eventTimestamp_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public global::Google.Protobuf.WellKnownTypes.Timestamp EventTimestamp {
              get { return eventTimestamp_; }
              set {
                eventTimestamp_ = value;
              }
            }

            /// <summary>Field number for the "vendor_specific_info_length" field.</summary>
            public const int VendorSpecificInfoLengthFieldNumber = 13;
            /// <summary>
            /// Field number 13 produces tag (13 &lt;&lt; 3) | 0 = 104, still a single byte because
            /// it is below 128.
            /// </summary>
            private int vendorSpecificInfoLength_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int VendorSpecificInfoLength {
              get { return vendorSpecificInfoLength_; }
              set {
                vendorSpecificInfoLength_ = value;
              }
            }

            /// <summary>Field number for the "event_length" field.</summary>
            public const int EventLengthFieldNumber = 14;
            /// <summary>
            /// Field number 14 produces tag (14 &lt;&lt; 3) | 0 = 112.
            /// </summary>
            private int eventLength_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int EventLength {
              get { return eventLength_; }
              set {
                eventLength_ = value;
              }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public override bool Equals(object other) {
              return Equals(other as Header);
            }

            /// <summary>
            /// Compares every field, including the timestamp by value through its own Equals and
            /// the unknown fields, so two headers parsed from identical bytes compare equal.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public bool Equals(Header other) {
              if (ReferenceEquals(other, null)) {
                return false;
              }
              if (ReferenceEquals(other, this)) {
                return true;
              }
              if (EventType != other.EventType) return false;
              if (EventTypeRevision != other.EventTypeRevision) return false;
              if (EventHeaderLength != other.EventHeaderLength) return false;
              if (ControllerIdentifier != other.ControllerIdentifier) return false;
              if (!object.Equals(EventTimestamp, other.EventTimestamp)) return false;
              if (VendorSpecificInfoLength != other.VendorSpecificInfoLength) return false;
              if (EventLength != other.EventLength) return false;
              return Equals(_unknownFields, other._unknownFields);
            }

            /// <summary>
            /// Only non-default fields join the hash; a default header hashes to 1, and equal
            /// headers hash alike because Equals sees the same defaults.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public override int GetHashCode() {
              int hash = 1;
              if (EventType != global::Torritix.Serdes.Nvme.PersistentEvent.Types.PersistentEventType.Unknown) hash ^= EventType.GetHashCode();
              if (EventTypeRevision != 0) hash ^= EventTypeRevision.GetHashCode();
              if (EventHeaderLength != 0) hash ^= EventHeaderLength.GetHashCode();
              if (ControllerIdentifier != 0) hash ^= ControllerIdentifier.GetHashCode();
              if (eventTimestamp_ != null) hash ^= EventTimestamp.GetHashCode();
              if (VendorSpecificInfoLength != 0) hash ^= VendorSpecificInfoLength.GetHashCode();
              if (EventLength != 0) hash ^= EventLength.GetHashCode();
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
            /// <summary>
            /// Writes the non-default fields in field-number order, then unknown fields. Tag 8 is
            /// (1 &lt;&lt; 3) | 0: field 1 as a varint.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
              if (EventType != global::Torritix.Serdes.Nvme.PersistentEvent.Types.PersistentEventType.Unknown) {
                output.WriteRawTag(8);
                // The enum goes out as its integer value, so an unlisted value taken from parsing
                // is written back unchanged.
                output.WriteEnum((int) EventType);
              }
              if (EventTypeRevision != 0) {
                output.WriteRawTag(16);
                // Int32 values are varint encoded; a negative number is sign-extended to 64 bits
                // and takes 10 bytes, which ComputeInt32Size also reports.
                output.WriteInt32(EventTypeRevision);
              }
              if (EventHeaderLength != 0) {
                output.WriteRawTag(24);
                // Tag 24 is (3 << 3) | 0: field 3 as a varint.
                output.WriteInt32(EventHeaderLength);
              }
              if (ControllerIdentifier != 0) {
                output.WriteRawTag(40);
                output.WriteInt32(ControllerIdentifier);
              }
              if (eventTimestamp_ != null) {
                // Tag 50 is (6 << 3) | 2: the timestamp is a length-delimited nested message.
                output.WriteRawTag(50);
                output.WriteMessage(EventTimestamp);
              }
              if (VendorSpecificInfoLength != 0) {
                output.WriteRawTag(104);
                output.WriteInt32(VendorSpecificInfoLength);
              }
              if (EventLength != 0) {
                output.WriteRawTag(112);
                output.WriteInt32(EventLength);
              }
              if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
              }
            }

            /// <summary>
            /// Mirrors InternalWriteTo field by field. For example, EventTypeRevision = 300 needs
            /// two 7-bit varint groups, so it adds 1 (tag) + 2 = 3 bytes; a value of 1 would add 2.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int CalculateSize() {
              int size = 0;
              if (EventType != global::Torritix.Serdes.Nvme.PersistentEvent.Types.PersistentEventType.Unknown) {
                size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) EventType);
              }
              if (EventTypeRevision != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(EventTypeRevision);
              }
              if (EventHeaderLength != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(EventHeaderLength);
              }
              if (ControllerIdentifier != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(ControllerIdentifier);
              }
              if (eventTimestamp_ != null) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(EventTimestamp);
              }
              if (VendorSpecificInfoLength != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(VendorSpecificInfoLength);
              }
              if (EventLength != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(EventLength);
              }
              if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
              }
              return size;
            }

            /// <summary>
            /// Only set fields in the source overwrite this header, so a merge cannot reset a field
            /// to 0 or Unknown; to clear one, assign it directly. The timestamp is merged into the
            /// existing one instead of being replaced.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public void MergeFrom(Header other) {
              if (other == null) {
                return;
              }
              if (other.EventType != global::Torritix.Serdes.Nvme.PersistentEvent.Types.PersistentEventType.Unknown) {
                EventType = other.EventType;
              }
              if (other.EventTypeRevision != 0) {
                EventTypeRevision = other.EventTypeRevision;
              }
              if (other.EventHeaderLength != 0) {
                EventHeaderLength = other.EventHeaderLength;
              }
              if (other.ControllerIdentifier != 0) {
                ControllerIdentifier = other.ControllerIdentifier;
              }
              if (other.eventTimestamp_ != null) {
                // A missing timestamp is created first, so the source's values land in a fresh
                // object rather than in the source's own instance.
                if (eventTimestamp_ == null) {
                  EventTimestamp = new global::Google.Protobuf.WellKnownTypes.Timestamp();
                }
                EventTimestamp.MergeFrom(other.EventTimestamp);
              }
              if (other.VendorSpecificInfoLength != 0) {
                VendorSpecificInfoLength = other.VendorSpecificInfoLength;
              }
              if (other.EventLength != 0) {
                EventLength = other.EventLength;
              }
              _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public void MergeFrom(pb::CodedInputStream input) {
              input.ReadRawMessage(this);
            }
            /// <summary>
            /// A scalar that appears twice on the wire ends up with the later value, because each
            /// read overwrites the field, while repeated timestamp fields merge into one object.
            /// </summary>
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
                    // The unchecked cast keeps whatever integer arrived, even one without a named
                    // member.
                    EventType = (global::Torritix.Serdes.Nvme.PersistentEvent.Types.PersistentEventType) input.ReadEnum();
                    break;
                  }
                  case 16: {
                    EventTypeRevision = input.ReadInt32();
                    break;
                  }
                  case 24: {
                    EventHeaderLength = input.ReadInt32();
                    break;
                  }
                  case 40: {
                    ControllerIdentifier = input.ReadInt32();
                    break;
                  }
                  case 50: {
                    // Reusing an existing timestamp means a second occurrence of field 6 merges
                    // its seconds and nanos into the first rather than replacing it.
                    if (eventTimestamp_ == null) {
                      EventTimestamp = new global::Google.Protobuf.WellKnownTypes.Timestamp();
                    }
                    input.ReadMessage(EventTimestamp);
                    break;
                  }
                  case 104: {
                    VendorSpecificInfoLength = input.ReadInt32();
                    break;
                  }
                  case 112: {
                    EventLength = input.ReadInt32();
                    break;
                  }
                }
              }
            }
          }

          public sealed partial class HealthSnapshotEvent : pb::IMessage<HealthSnapshotEvent>
              , pb::IBufferMessage
          {
            /// <summary>
            /// Static parser for the health snapshot body.
            /// </summary>
            private static readonly pb::MessageParser<HealthSnapshotEvent> _parser = new pb::MessageParser<HealthSnapshotEvent>(() => new HealthSnapshotEvent());
            private pb::UnknownFieldSet _unknownFields;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static pb::MessageParser<HealthSnapshotEvent> Parser { get { return _parser; } }

            /// <summary>
            /// Second nested type of PersistentEvent's descriptor.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static pbr::MessageDescriptor Descriptor {
              get { return global::Torritix.Serdes.Nvme.PersistentEvent.Descriptor.NestedTypes[1]; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            pbr::MessageDescriptor pb::IMessage.Descriptor {
              get { return Descriptor; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public HealthSnapshotEvent() {
              OnConstruction();
            }

            partial void OnConstruction();

            /// <summary>
            /// Both message fields are cloned when present, and a null field stays null, so the
            /// copy keeps the same set and unset state.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public HealthSnapshotEvent(HealthSnapshotEvent other) : this() {
              header_ = other.header_ != null ? other.header_.Clone() : null;
              eventData_ = other.eventData_ != null ? other.eventData_.Clone() : null;
              _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public HealthSnapshotEvent Clone() {
              return new HealthSnapshotEvent(this);
            }

            /// <summary>Field number for the "header" field.</summary>
            public const int HeaderFieldNumber = 1;
            /// <summary>
            /// Null means no header; the write, size, hash and merge code all test this field for
            /// null before using it.
            /// </summary>
            private global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header header_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header Header {
              get { return header_; }
              set {
                header_ = value;
              }
            }

            /// <summary>Field number for the "event_data" field.</summary>
            public const int EventDataFieldNumber = 2;
            /// <summary>
            /// Holds the snapshot payload as a HealthInfo message from this namespace; this class
            /// relies only on its Clone, Equals, GetHashCode and MergeFrom members.
            /// </summary>
            private global::Torritix.Serdes.Nvme.HealthInfo eventData_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public global::Torritix.Serdes.Nvme.HealthInfo EventData {
              get { return eventData_; }
              set {
                eventData_ = value;
              }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public override bool Equals(object other) {
              return Equals(other as HealthSnapshotEvent);
            }

            /// <summary>
            /// Equal when the headers and payloads are equal by value (or both null) and the
            /// unknown fields match.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public bool Equals(HealthSnapshotEvent other) {
              if (ReferenceEquals(other, null)) {
                return false;
              }
              if (ReferenceEquals(other, this)) {
                return true;
              }
              if (!object.Equals(Header, other.Header)) return false;
              if (!object.Equals(EventData, other.EventData)) return false;
              return Equals(_unknownFields, other._unknownFields);
            }

            /// <summary>
            /// XORs the hashes of the present sub-messages onto 1; an empty snapshot hashes to 1.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public override int GetHashCode() {
              int hash = 1;
              if (header_ != null) hash ^= Header.GetHashCode();
              if (eventData_ != null) hash ^= EventData.GetHashCode();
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
            /// <summary>
            /// Tag 10 carries the header and tag 18 the payload, both length-delimited; an absent
            /// one is skipped.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
              if (header_ != null) {
                output.WriteRawTag(10);
                output.WriteMessage(Header);
              }
              if (eventData_ != null) {
                output.WriteRawTag(18);
                output.WriteMessage(EventData);
              }
              if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
              }
            }

            /// <summary>
            /// Two optional nested messages, each costing a one-byte tag plus its length-prefixed
            /// size.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int CalculateSize() {
              int size = 0;
              if (header_ != null) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
              }
              if (eventData_ != null) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(EventData);
              }
              if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
              }
              return size;
            }

            /// <summary>
            /// Present sub-messages from the source are merged into this one's, creating them when
            /// missing; absent ones leave this side as it was.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public void MergeFrom(HealthSnapshotEvent other) {
              if (other == null) {
                return;
              }
              if (other.header_ != null) {
                if (header_ == null) {
                  Header = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header();
                }
                Header.MergeFrom(other.Header);
              }
              if (other.eventData_ != null) {
                if (eventData_ == null) {
                  EventData = new global::Torritix.Serdes.Nvme.HealthInfo();
                }
                EventData.MergeFrom(other.EventData);
              }
              _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public void MergeFrom(pb::CodedInputStream input) {
              input.ReadRawMessage(this);
            }
            /// <summary>
            /// Repeated occurrences of either field merge into the same object instead of replacing
            /// it, matching MergeFrom.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
              uint tag;
              while ((tag = input.ReadTag()) != 0) {
              switch(tag) {
                  default:
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                  case 10: {
                    if (header_ == null) {
                      Header = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header();
                    }
                    input.ReadMessage(Header);
                    break;
                  }
                  case 18: {
                    if (eventData_ == null) {
                      EventData = new global::Torritix.Serdes.Nvme.HealthInfo();
                    }
                    input.ReadMessage(EventData);
                    break;
                  }
                }
              }
            }
          }

          public sealed partial class FirmwareCommitEvent : pb::IMessage<FirmwareCommitEvent>
              , pb::IBufferMessage
          {
            /// <summary>
            /// Static parser for the firmware commit body.
            /// </summary>
            private static readonly pb::MessageParser<FirmwareCommitEvent> _parser = new pb::MessageParser<FirmwareCommitEvent>(() => new FirmwareCommitEvent());
            private pb::UnknownFieldSet _unknownFields;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static pb::MessageParser<FirmwareCommitEvent> Parser { get { return _parser; } }

            /// <summary>
            /// Third nested type of PersistentEvent's descriptor.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static pbr::MessageDescriptor Descriptor {
              get { return global::Torritix.Serdes.Nvme.PersistentEvent.Descriptor.NestedTypes[2]; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            pbr::MessageDescriptor pb::IMessage.Descriptor {
              get { return Descriptor; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public FirmwareCommitEvent() {
              OnConstruction();
            }

            partial void OnConstruction();

            /// <summary>
            /// Strings are assigned directly, which is enough because .NET strings cannot change;
            /// the header is cloned because it is a mutable message.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public FirmwareCommitEvent(FirmwareCommitEvent other) : this() {
              header_ = other.header_ != null ? other.header_.Clone() : null;
              oldFirmwareRevision_ = other.oldFirmwareRevision_;
              newFirmwareRevision_ = other.newFirmwareRevision_;
              firmwareCommitAction_ = other.firmwareCommitAction_;
              firmwareSlot_ = other.firmwareSlot_;
              statusCodeType_ = other.statusCodeType_;
              statusReturned_ = other.statusReturned_;
              vendorAssignedFirmwareCommitResultCode_ = other.vendorAssignedFirmwareCommitResultCode_;
              _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public FirmwareCommitEvent Clone() {
              return new FirmwareCommitEvent(this);
            }

            /// <summary>Field number for the "header" field.</summary>
            public const int HeaderFieldNumber = 1;
            /// <summary>
            /// Optional header, null when absent, shared in layout with the other event bodies.
            /// </summary>
            private global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header header_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header Header {
              get { return header_; }
              set {
                header_ = value;
              }
            }

            /// <summary>Field number for the "old_firmware_revision" field.</summary>
            public const int OldFirmwareRevisionFieldNumber = 2;
            /// <summary>
            /// Starts as the empty string and can never become null: the setter rejects null with
            /// an ArgumentNullException, which is why other code can read Length without a null
            /// check.
            /// </summary>
            private string oldFirmwareRevision_ = "";
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public string OldFirmwareRevision {
              get { return oldFirmwareRevision_; }
              set {
                oldFirmwareRevision_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
              }
            }

            /// <summary>Field number for the "new_firmware_revision" field.</summary>
            public const int NewFirmwareRevisionFieldNumber = 3;
            /// <summary>
            /// Same non-null string rule as OldFirmwareRevision; an empty string counts as unset
            /// and is not written.
            /// </summary>
            private string newFirmwareRevision_ = "";
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public string NewFirmwareRevision {
              get { return newFirmwareRevision_; }
              set {
                newFirmwareRevision_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
              }
            }

            /// <summary>Field number for the "firmware_commit_action" field.</summary>
            public const int FirmwareCommitActionFieldNumber = 4;
            /// <summary>
            /// Int field where 0 means unset; written with tag 32, that is (4 &lt;&lt; 3) | 0.
            /// </summary>
            private int firmwareCommitAction_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int FirmwareCommitAction {
              get { return firmwareCommitAction_; }
              set {
                firmwareCommitAction_ = value;
              }
            }

            /// <summary>Field number for the "firmware_slot" field.</summary>
            public const int FirmwareSlotFieldNumber = 5;
            /// <summary>
            /// Tag 40, that is (5 &lt;&lt; 3) | 0. The same number appears in Header, but tags are
            /// scoped to each message, so the two do not clash.
            /// </summary>
            private int firmwareSlot_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int FirmwareSlot {
              get { return firmwareSlot_; }
              set {
                firmwareSlot_ = value;
              }
            }

            /// <summary>Field number for the "status_code_type" field.</summary>
            public const int StatusCodeTypeFieldNumber = 6;
            /// <summary>
            /// Tag 48, that is (6 &lt;&lt; 3) | 0.
            /// </summary>
            private int statusCodeType_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int StatusCodeType {
              get { return statusCodeType_; }
              set {
                statusCodeType_ = value;
              }
            }

            /// <summary>Field number for the "status_returned" field.</summary>
            public const int StatusReturnedFieldNumber = 7;
            /// <summary>
            /// Tag 56, that is (7 &lt;&lt; 3) | 0.
            /// </summary>
            private int statusReturned_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int StatusReturned {
              get { return statusReturned_; }
              set {
                statusReturned_ = value;
              }
            }

            /// <summary>Field number for the "vendor_assigned_firmware_commit_result_code" field.</summary>
            public const int VendorAssignedFirmwareCommitResultCodeFieldNumber = 8;
            /// <summary>
            /// Tag 64, that is (8 &lt;&lt; 3) | 0.
            /// </summary>
            private int vendorAssignedFirmwareCommitResultCode_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int VendorAssignedFirmwareCommitResultCode {
              get { return vendorAssignedFirmwareCommitResultCode_; }
              set {
                vendorAssignedFirmwareCommitResultCode_ = value;
              }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public override bool Equals(object other) {
              return Equals(other as FirmwareCommitEvent);
            }

            /// <summary>
            /// Compares the header by value and the strings with C#'s == operator, which is ordinal
            /// and case-sensitive, so "A1" and "a1" differ.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public bool Equals(FirmwareCommitEvent other) {
              if (ReferenceEquals(other, null)) {
                return false;
              }
              if (ReferenceEquals(other, this)) {
                return true;
              }
              if (!object.Equals(Header, other.Header)) return false;
              if (OldFirmwareRevision != other.OldFirmwareRevision) return false;
              if (NewFirmwareRevision != other.NewFirmwareRevision) return false;
              if (FirmwareCommitAction != other.FirmwareCommitAction) return false;
              if (FirmwareSlot != other.FirmwareSlot) return false;
              if (StatusCodeType != other.StatusCodeType) return false;
              if (StatusReturned != other.StatusReturned) return false;
              if (VendorAssignedFirmwareCommitResultCode != other.VendorAssignedFirmwareCommitResultCode) return false;
              return Equals(_unknownFields, other._unknownFields);
            }

            /// <summary>
            /// Strings join the hash only when non-empty, matching the rule that the empty string
            /// is the unset value.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public override int GetHashCode() {
              int hash = 1;
              if (header_ != null) hash ^= Header.GetHashCode();
              if (OldFirmwareRevision.Length != 0) hash ^= OldFirmwareRevision.GetHashCode();
              if (NewFirmwareRevision.Length != 0) hash ^= NewFirmwareRevision.GetHashCode();
              if (FirmwareCommitAction != 0) hash ^= FirmwareCommitAction.GetHashCode();
              if (FirmwareSlot != 0) hash ^= FirmwareSlot.GetHashCode();
              if (StatusCodeType != 0) hash ^= StatusCodeType.GetHashCode();
              if (StatusReturned != 0) hash ^= StatusReturned.GetHashCode();
              if (VendorAssignedFirmwareCommitResultCode != 0) hash ^= VendorAssignedFirmwareCommitResultCode.GetHashCode();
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
            /// <summary>
            /// Writes the set fields in field-number order; strings go out as UTF-8 bytes behind a
            /// varint length, under tags 18 and 26 (wire type 2).
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
              if (header_ != null) {
                output.WriteRawTag(10);
                output.WriteMessage(Header);
              }
              if (OldFirmwareRevision.Length != 0) {
                output.WriteRawTag(18);
                output.WriteString(OldFirmwareRevision);
              }
              if (NewFirmwareRevision.Length != 0) {
                output.WriteRawTag(26);
                output.WriteString(NewFirmwareRevision);
              }
              if (FirmwareCommitAction != 0) {
                output.WriteRawTag(32);
                output.WriteInt32(FirmwareCommitAction);
              }
              if (FirmwareSlot != 0) {
                output.WriteRawTag(40);
                output.WriteInt32(FirmwareSlot);
              }
              if (StatusCodeType != 0) {
                output.WriteRawTag(48);
                output.WriteInt32(StatusCodeType);
              }
              if (StatusReturned != 0) {
                output.WriteRawTag(56);
                output.WriteInt32(StatusReturned);
              }
              if (VendorAssignedFirmwareCommitResultCode != 0) {
                output.WriteRawTag(64);
                output.WriteInt32(VendorAssignedFirmwareCommitResultCode);
              }
              if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
              }
            }

            /// <summary>
            /// ComputeStringSize counts the UTF-8 byte length plus its varint prefix. For example,
            /// OldFirmwareRevision = "1.0" costs 1 (tag) + 1 (length) + 3 = 5 bytes; non-ASCII
            /// characters take more than one byte each.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int CalculateSize() {
              int size = 0;
              if (header_ != null) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
              }
              if (OldFirmwareRevision.Length != 0) {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(OldFirmwareRevision);
              }
              if (NewFirmwareRevision.Length != 0) {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(NewFirmwareRevision);
              }
              if (FirmwareCommitAction != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(FirmwareCommitAction);
              }
              if (FirmwareSlot != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(FirmwareSlot);
              }
              if (StatusCodeType != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(StatusCodeType);
              }
              if (StatusReturned != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(StatusReturned);
              }
              if (VendorAssignedFirmwareCommitResultCode != 0) {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(VendorAssignedFirmwareCommitResultCode);
              }
              if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
              }
              return size;
            }

            /// <summary>
            /// Non-empty strings and non-zero ints from the source overwrite this one's; empty and
            /// zero values are skipped, so merging cannot clear a revision string.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public void MergeFrom(FirmwareCommitEvent other) {
              if (other == null) {
                return;
              }
              if (other.header_ != null) {
                if (header_ == null) {
                  Header = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header();
                }
                Header.MergeFrom(other.Header);
              }
              if (other.OldFirmwareRevision.Length != 0) {
                OldFirmwareRevision = other.OldFirmwareRevision;
              }
              if (other.NewFirmwareRevision.Length != 0) {
                NewFirmwareRevision = other.NewFirmwareRevision;
              }
              if (other.FirmwareCommitAction != 0) {
                FirmwareCommitAction = other.FirmwareCommitAction;
              }
              if (other.FirmwareSlot != 0) {
                FirmwareSlot = other.FirmwareSlot;
              }
              if (other.StatusCodeType != 0) {
                StatusCodeType = other.StatusCodeType;
              }
              if (other.StatusReturned != 0) {
                StatusReturned = other.StatusReturned;
              }
              if (other.VendorAssignedFirmwareCommitResultCode != 0) {
                VendorAssignedFirmwareCommitResultCode = other.VendorAssignedFirmwareCommitResultCode;
              }
              _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public void MergeFrom(pb::CodedInputStream input) {
              input.ReadRawMessage(this);
            }
            /// <summary>
            /// Each string or int read replaces the current value, so the last occurrence on the
            /// wire wins; a null string cannot result here because ReadString returns a string.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
              uint tag;
              while ((tag = input.ReadTag()) != 0) {
              switch(tag) {
                  default:
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                  case 10: {
                    if (header_ == null) {
                      Header = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header();
                    }
                    input.ReadMessage(Header);
                    break;
                  }
                  case 18: {
                    OldFirmwareRevision = input.ReadString();
                    break;
                  }
                  case 26: {
                    NewFirmwareRevision = input.ReadString();
                    break;
                  }
                  case 32: {
                    FirmwareCommitAction = input.ReadInt32();
                    break;
                  }
                  case 40: {
                    FirmwareSlot = input.ReadInt32();
                    break;
                  }
                  case 48: {
                    StatusCodeType = input.ReadInt32();
                    break;
                  }
                  case 56: {
                    StatusReturned = input.ReadInt32();
                    break;
                  }
                  case 64: {
                    VendorAssignedFirmwareCommitResultCode = input.ReadInt32();
                    break;
                  }
                }
              }
            }
          }

          public sealed partial class TimestampChangeEvent : pb::IMessage<TimestampChangeEvent>
              , pb::IBufferMessage
          {
            /// <summary>
            /// Static parser for the timestamp change body.
            /// </summary>
            private static readonly pb::MessageParser<TimestampChangeEvent> _parser = new pb::MessageParser<TimestampChangeEvent>(() => new TimestampChangeEvent());
            private pb::UnknownFieldSet _unknownFields;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static pb::MessageParser<TimestampChangeEvent> Parser { get { return _parser; } }

            /// <summary>
            /// Fourth nested type of PersistentEvent's descriptor.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static pbr::MessageDescriptor Descriptor {
              get { return global::Torritix.Serdes.Nvme.PersistentEvent.Descriptor.NestedTypes[3]; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            pbr::MessageDescriptor pb::IMessage.Descriptor {
              get { return Descriptor; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public TimestampChangeEvent() {
              OnConstruction();
            }

            partial void OnConstruction();

            /// <summary>
            /// The header and previous timestamp are cloned when present; the long is copied by
            /// value.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public TimestampChangeEvent(TimestampChangeEvent other) : this() {
              header_ = other.header_ != null ? other.header_.Clone() : null;
              previousTimestamp_ = other.previousTimestamp_ != null ? other.previousTimestamp_.Clone() : null;
              millisecondsSinceReset_ = other.millisecondsSinceReset_;
              _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public TimestampChangeEvent Clone() {
              return new TimestampChangeEvent(this);
            }

            /// <summary>Field number for the "header" field.</summary>
            public const int HeaderFieldNumber = 1;
            private global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header header_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header Header {
              get { return header_; }
              set {
                header_ = value;
              }
            }

            /// <summary>Field number for the "previous_timestamp" field.</summary>
            public const int PreviousTimestampFieldNumber = 2;
            /// <summary>
            /// Null means the previous timestamp is absent, which is distinct from a zero
            /// timestamp; only non-null values are written.
            /// </summary>
            private global::Google.Protobuf.WellKnownTypes.Timestamp previousTimestamp_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public global::Google.Protobuf.WellKnownTypes.Timestamp PreviousTimestamp {
              get { return previousTimestamp_; }
              set {
                previousTimestamp_ = value;
              }
            }

            /// <summary>Field number for the "milliseconds_since_reset" field.</summary>
            public const int MillisecondsSinceResetFieldNumber = 3;
            /// <summary>
            /// A signed 64-bit count with 0 as unset, written as a varint under tag 24, that is (3
            /// &lt;&lt; 3) | 0. For example, 1000 encodes in 2 bytes, so the field costs 3.
            /// </summary>
            private long millisecondsSinceReset_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public long MillisecondsSinceReset {
              get { return millisecondsSinceReset_; }
              set {
                millisecondsSinceReset_ = value;
              }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public override bool Equals(object other) {
              return Equals(other as TimestampChangeEvent);
            }

            /// <summary>
            /// Compares the header and timestamp by value and the millisecond count exactly.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public bool Equals(TimestampChangeEvent other) {
              if (ReferenceEquals(other, null)) {
                return false;
              }
              if (ReferenceEquals(other, this)) {
                return true;
              }
              if (!object.Equals(Header, other.Header)) return false;
              if (!object.Equals(PreviousTimestamp, other.PreviousTimestamp)) return false;
              if (MillisecondsSinceReset != other.MillisecondsSinceReset) return false;
              return Equals(_unknownFields, other._unknownFields);
            }

            /// <summary>
            /// The 0L comparison matches the long type; only non-default parts join the hash.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public override int GetHashCode() {
              int hash = 1;
              if (header_ != null) hash ^= Header.GetHashCode();
              if (previousTimestamp_ != null) hash ^= PreviousTimestamp.GetHashCode();
              if (MillisecondsSinceReset != 0L) hash ^= MillisecondsSinceReset.GetHashCode();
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
            /// <summary>
            /// Writes the header under tag 10, the previous timestamp under tag 18 and the count
            /// under tag 24; a negative count is written as a 10-byte varint.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
              if (header_ != null) {
                output.WriteRawTag(10);
                output.WriteMessage(Header);
              }
              if (previousTimestamp_ != null) {
                output.WriteRawTag(18);
                output.WriteMessage(PreviousTimestamp);
              }
              if (MillisecondsSinceReset != 0L) {
                output.WriteRawTag(24);
                output.WriteInt64(MillisecondsSinceReset);
              }
              if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
              }
            }

            /// <summary>
            /// Sizes the same three fields; ComputeInt64Size gives 1 to 10 bytes depending on the
            /// value's magnitude and sign.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int CalculateSize() {
              int size = 0;
              if (header_ != null) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
              }
              if (previousTimestamp_ != null) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(PreviousTimestamp);
              }
              if (MillisecondsSinceReset != 0L) {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(MillisecondsSinceReset);
              }
              if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
              }
              return size;
            }

            /// <summary>
            /// Message fields merge into existing ones, and the count overwrites only when the
            /// source's is non-zero.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public void MergeFrom(TimestampChangeEvent other) {
              if (other == null) {
                return;
              }
              if (other.header_ != null) {
                if (header_ == null) {
                  Header = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header();
                }
                Header.MergeFrom(other.Header);
              }
              if (other.previousTimestamp_ != null) {
                if (previousTimestamp_ == null) {
                  PreviousTimestamp = new global::Google.Protobuf.WellKnownTypes.Timestamp();
                }
                PreviousTimestamp.MergeFrom(other.PreviousTimestamp);
              }
              if (other.MillisecondsSinceReset != 0L) {
                MillisecondsSinceReset = other.MillisecondsSinceReset;
              }
              _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public void MergeFrom(pb::CodedInputStream input) {
              input.ReadRawMessage(this);
            }
            /// <summary>
            /// A repeated header or timestamp merges into the existing object; a repeated count
            /// keeps the last value read.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
              uint tag;
              while ((tag = input.ReadTag()) != 0) {
              switch(tag) {
                  default:
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                  case 10: {
                    if (header_ == null) {
                      Header = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header();
                    }
                    input.ReadMessage(Header);
                    break;
                  }
                  case 18: {
                    if (previousTimestamp_ == null) {
                      PreviousTimestamp = new global::Google.Protobuf.WellKnownTypes.Timestamp();
                    }
                    input.ReadMessage(PreviousTimestamp);
                    break;
                  }
                  case 24: {
                    MillisecondsSinceReset = input.ReadInt64();
                    break;
                  }
                }
              }
            }
          }

          public sealed partial class PowerOnOrResetEvent : pb::IMessage<PowerOnOrResetEvent>
              , pb::IBufferMessage
          {
            /// <summary>
            /// Static parser for the power-on or reset body.
            /// </summary>
            private static readonly pb::MessageParser<PowerOnOrResetEvent> _parser = new pb::MessageParser<PowerOnOrResetEvent>(() => new PowerOnOrResetEvent());
            private pb::UnknownFieldSet _unknownFields;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static pb::MessageParser<PowerOnOrResetEvent> Parser { get { return _parser; } }

            /// <summary>
            /// Fifth nested type of PersistentEvent's descriptor.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static pbr::MessageDescriptor Descriptor {
              get { return global::Torritix.Serdes.Nvme.PersistentEvent.Descriptor.NestedTypes[4]; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            pbr::MessageDescriptor pb::IMessage.Descriptor {
              get { return Descriptor; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public PowerOnOrResetEvent() {
              OnConstruction();
            }

            partial void OnConstruction();

            /// <summary>
            /// The list field is readonly and always created, so it is cloned without a null check,
            /// while the header still needs one.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public PowerOnOrResetEvent(PowerOnOrResetEvent other) : this() {
              header_ = other.header_ != null ? other.header_.Clone() : null;
              firmwareRevision_ = other.firmwareRevision_;
              // The copy gets its own RepeatedField, so adding or removing entries in the copy
              // leaves the source's list alone.
              controllerResetInfo_ = other.controllerResetInfo_.Clone();
              _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public PowerOnOrResetEvent Clone() {
              return new PowerOnOrResetEvent(this);
            }

            /// <summary>Field number for the "header" field.</summary>
            public const int HeaderFieldNumber = 1;
            private global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header header_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header Header {
              get { return header_; }
              set {
                header_ = value;
              }
            }

            /// <summary>Field number for the "firmware_revision" field.</summary>
            public const int FirmwareRevisionFieldNumber = 2;
            /// <summary>
            /// Non-null string with "" as unset; the setter throws on null.
            /// </summary>
            private string firmwareRevision_ = "";
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public string FirmwareRevision {
              get { return firmwareRevision_; }
              set {
                firmwareRevision_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
              }
            }

            /// <summary>Field number for the "controller_reset_info" field.</summary>
            public const int ControllerResetInfoFieldNumber = 3;
            /// <summary>
            /// The codec carries tag 26, that is (3 &lt;&lt; 3) | 2, and the ControllerResetInfo
            /// parser. Each list entry is written as its own tag and length-prefixed message, and
            /// read back the same way.
            /// </summary>
            private static readonly pb::FieldCodec<global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent.Types.ControllerResetInfo> _repeated_controllerResetInfo_codec
                = pb::FieldCodec.ForMessage(26, global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent.Types.ControllerResetInfo.Parser);
            /// <summary>
            /// Created once and never replaced; the property has no setter, so callers change the
            /// contents in place. An empty list writes nothing.
            /// </summary>
            private readonly pbc::RepeatedField<global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent.Types.ControllerResetInfo> controllerResetInfo_ = new pbc::RepeatedField<global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent.Types.ControllerResetInfo>();
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public pbc::RepeatedField<global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent.Types.ControllerResetInfo> ControllerResetInfo {
              get { return controllerResetInfo_; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public override bool Equals(object other) {
              return Equals(other as PowerOnOrResetEvent);
            }

            /// <summary>
            /// Equal when the header and firmware string match, the two lists hold equal entries in
            /// the same order, and the unknown fields match.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public bool Equals(PowerOnOrResetEvent other) {
              if (ReferenceEquals(other, null)) {
                return false;
              }
              if (ReferenceEquals(other, this)) {
                return true;
              }
              if (!object.Equals(Header, other.Header)) return false;
              if (FirmwareRevision != other.FirmwareRevision) return false;
              if(!controllerResetInfo_.Equals(other.controllerResetInfo_)) return false;
              return Equals(_unknownFields, other._unknownFields);
            }

            /// <summary>
            /// The list's hash is always mixed in, even when it is empty, because the list itself
            /// is never null.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public override int GetHashCode() {
              int hash = 1;
              if (header_ != null) hash ^= Header.GetHashCode();
              if (FirmwareRevision.Length != 0) hash ^= FirmwareRevision.GetHashCode();
              hash ^= controllerResetInfo_.GetHashCode();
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
              if (header_ != null) {
                output.WriteRawTag(10);
                output.WriteMessage(Header);
              }
              if (FirmwareRevision.Length != 0) {
                output.WriteRawTag(18);
                output.WriteString(FirmwareRevision);
              }
              // Writes every entry in list order under tag 26; nothing is emitted for an empty
              // list.
              controllerResetInfo_.WriteTo(ref output, _repeated_controllerResetInfo_codec);
              if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
              }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int CalculateSize() {
              int size = 0;
              if (header_ != null) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
              }
              if (FirmwareRevision.Length != 0) {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(FirmwareRevision);
              }
              // Adds the tag, length prefix and body size of every entry, matching what WriteTo
              // emits with the same codec.
              size += controllerResetInfo_.CalculateSize(_repeated_controllerResetInfo_codec);
              if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
              }
              return size;
            }

            /// <summary>
            /// The header merges and the firmware string overwrites when non-empty, but list
            /// entries are appended rather than matched up: merging a source with two entries twice
            /// leaves four more entries here.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public void MergeFrom(PowerOnOrResetEvent other) {
              if (other == null) {
                return;
              }
              if (other.header_ != null) {
                if (header_ == null) {
                  Header = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header();
                }
                Header.MergeFrom(other.Header);
              }
              if (other.FirmwareRevision.Length != 0) {
                FirmwareRevision = other.FirmwareRevision;
              }
              controllerResetInfo_.Add(other.controllerResetInfo_);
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
                  case 10: {
                    if (header_ == null) {
                      Header = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header();
                    }
                    input.ReadMessage(Header);
                    break;
                  }
                  case 18: {
                    FirmwareRevision = input.ReadString();
                    break;
                  }
                  case 26: {
                    // Reads the entry at the current tag through the codec and appends it, so
                    // entries keep the order in which they appear on the wire.
                    controllerResetInfo_.AddEntriesFrom(ref input, _repeated_controllerResetInfo_codec);
                    break;
                  }
                }
              }
            }

            #region Nested types
            /// <summary>Container for nested types declared in the PowerOnOrResetEvent message type.</summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static partial class Types {
              public sealed partial class ControllerResetInfo : pb::IMessage<ControllerResetInfo>
                  , pb::IBufferMessage
              {
                /// <summary>
                /// Static parser for a single controller reset record; the list codec in
                /// PowerOnOrResetEvent uses it to read each entry.
                /// </summary>
                private static readonly pb::MessageParser<ControllerResetInfo> _parser = new pb::MessageParser<ControllerResetInfo>(() => new ControllerResetInfo());
                private pb::UnknownFieldSet _unknownFields;

                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public static pb::MessageParser<ControllerResetInfo> Parser { get { return _parser; } }

                /// <summary>
                /// The first nested type of PowerOnOrResetEvent's descriptor, not of
                /// PersistentEvent's, because this record is declared inside that body.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public static pbr::MessageDescriptor Descriptor {
                  get { return global::Torritix.Serdes.Nvme.PersistentEvent.Types.PowerOnOrResetEvent.Descriptor.NestedTypes[0]; }
                }

                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                pbr::MessageDescriptor pb::IMessage.Descriptor {
                  get { return Descriptor; }
                }

                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public ControllerResetInfo() {
                  OnConstruction();
                }

                partial void OnConstruction();

                /// <summary>
                /// Scalars are copied by value and the timestamp is cloned when present.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public ControllerResetInfo(ControllerResetInfo other) : this() {
                  controllerId_ = other.controllerId_;
                  firmwareActivation_ = other.firmwareActivation_;
                  operationInProgress_ = other.operationInProgress_;
                  controllerPowerCycle_ = other.controllerPowerCycle_;
                  powerOnMilliseconds_ = other.powerOnMilliseconds_;
                  controllerTimestamp_ = other.controllerTimestamp_ != null ? other.controllerTimestamp_.Clone() : null;
                  _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
                }

                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public ControllerResetInfo Clone() {
                  return new ControllerResetInfo(this);
                }

                /// <summary>Field number for the "controller_id" field.</summary>
                public const int ControllerIdFieldNumber = 1;
                /// <summary>
                /// Int with 0 as unset, written under tag 8.
                /// </summary>
                private int controllerId_;
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public int ControllerId {
                  get { return controllerId_; }
                  set {
                    controllerId_ = value;
                  }
                }

                /// <summary>Field number for the "firmware_activation" field.</summary>
                public const int FirmwareActivationFieldNumber = 2;
                /// <summary>
                /// Tag 16, that is (2 &lt;&lt; 3) | 0. This is tag value 16, a single byte, not
                /// field number 16.
                /// </summary>
                private int firmwareActivation_;
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public int FirmwareActivation {
                  get { return firmwareActivation_; }
                  set {
                    firmwareActivation_ = value;
                  }
                }

                /// <summary>Field number for the "operation_in_progress" field.</summary>
                public const int OperationInProgressFieldNumber = 3;
                /// <summary>
                /// Tag 24, that is (3 &lt;&lt; 3) | 0.
                /// </summary>
                private int operationInProgress_;
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public int OperationInProgress {
                  get { return operationInProgress_; }
                  set {
                    operationInProgress_ = value;
                  }
                }

                /// <summary>Field number for the "controller_power_cycle" field.</summary>
                public const int ControllerPowerCycleFieldNumber = 16;
                /// <summary>
                /// Unsigned, so it is written with WriteUInt32 and never sign-extended: a value
                /// above int.MaxValue still encodes in at most 5 bytes.
                /// </summary>
                private uint controllerPowerCycle_;
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public uint ControllerPowerCycle {
                  get { return controllerPowerCycle_; }
                  set {
                    controllerPowerCycle_ = value;
                  }
                }

                /// <summary>Field number for the "power_on_milliseconds" field.</summary>
                public const int PowerOnMillisecondsFieldNumber = 17;
                /// <summary>
                /// Signed 64-bit value with 0 as unset, under field number 17.
                /// </summary>
                private long powerOnMilliseconds_;
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public long PowerOnMilliseconds {
                  get { return powerOnMilliseconds_; }
                  set {
                    powerOnMilliseconds_ = value;
                  }
                }

                /// <summary>Field number for the "controller_timestamp" field.</summary>
                public const int ControllerTimestampFieldNumber = 18;
                /// <summary>
                /// Optional timestamp under field number 18; null means absent.
                /// </summary>
                private global::Google.Protobuf.WellKnownTypes.Timestamp controllerTimestamp_;
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public global::Google.Protobuf.WellKnownTypes.Timestamp ControllerTimestamp {
                  get { return controllerTimestamp_; }
                  set {
                    controllerTimestamp_ = value;
                  }
                }

                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public override bool Equals(object other) {
                  return Equals(other as ControllerResetInfo);
                }

                /// <summary>
                /// Compares all six fields, the timestamp by value, plus the unknown fields.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public bool Equals(ControllerResetInfo other) {
                  if (ReferenceEquals(other, null)) {
                    return false;
                  }
                  if (ReferenceEquals(other, this)) {
                    return true;
                  }
                  if (ControllerId != other.ControllerId) return false;
                  if (FirmwareActivation != other.FirmwareActivation) return false;
                  if (OperationInProgress != other.OperationInProgress) return false;
                  if (ControllerPowerCycle != other.ControllerPowerCycle) return false;
                  if (PowerOnMilliseconds != other.PowerOnMilliseconds) return false;
                  if (!object.Equals(ControllerTimestamp, other.ControllerTimestamp)) return false;
                  return Equals(_unknownFields, other._unknownFields);
                }

                /// <summary>
                /// Non-default scalars and a present timestamp join the hash; a default record
                /// hashes to 1.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public override int GetHashCode() {
                  int hash = 1;
                  if (ControllerId != 0) hash ^= ControllerId.GetHashCode();
                  if (FirmwareActivation != 0) hash ^= FirmwareActivation.GetHashCode();
                  if (OperationInProgress != 0) hash ^= OperationInProgress.GetHashCode();
                  if (ControllerPowerCycle != 0) hash ^= ControllerPowerCycle.GetHashCode();
                  if (PowerOnMilliseconds != 0L) hash ^= PowerOnMilliseconds.GetHashCode();
                  if (controllerTimestamp_ != null) hash ^= ControllerTimestamp.GetHashCode();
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
                /// <summary>
                /// Field numbers 16 and above produce tag values of 128 or more, which need two
                /// varint bytes. Field 16 gives (16 &lt;&lt; 3) | 0 = 128, sent as 128, 1: the low
                /// seven bits with the continuation bit set, then 128 &gt;&gt; 7 = 1.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
                  if (ControllerId != 0) {
                    output.WriteRawTag(8);
                    output.WriteInt32(ControllerId);
                  }
                  if (FirmwareActivation != 0) {
                    output.WriteRawTag(16);
                    output.WriteInt32(FirmwareActivation);
                  }
                  if (OperationInProgress != 0) {
                    output.WriteRawTag(24);
                    output.WriteInt32(OperationInProgress);
                  }
                  if (ControllerPowerCycle != 0) {
                    output.WriteRawTag(128, 1);
                    output.WriteUInt32(ControllerPowerCycle);
                  }
                  if (PowerOnMilliseconds != 0L) {
                    // Field 17 gives (17 << 3) | 0 = 136, sent as 136, 1.
                    output.WriteRawTag(136, 1);
                    output.WriteInt64(PowerOnMilliseconds);
                  }
                  if (controllerTimestamp_ != null) {
                    // Field 18 gives (18 << 3) | 2 = 146, sent as 146, 1, because the timestamp is
                    // length-delimited.
                    output.WriteRawTag(146, 1);
                    output.WriteMessage(ControllerTimestamp);
                  }
                  if (_unknownFields != null) {
                    _unknownFields.WriteTo(ref output);
                  }
                }

                /// <summary>
                /// The first three fields add 1 for their tag and the last three add 2, matching
                /// the two-byte tags written for field numbers 16 to 18.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public int CalculateSize() {
                  int size = 0;
                  if (ControllerId != 0) {
                    size += 1 + pb::CodedOutputStream.ComputeInt32Size(ControllerId);
                  }
                  if (FirmwareActivation != 0) {
                    size += 1 + pb::CodedOutputStream.ComputeInt32Size(FirmwareActivation);
                  }
                  if (OperationInProgress != 0) {
                    size += 1 + pb::CodedOutputStream.ComputeInt32Size(OperationInProgress);
                  }
                  if (ControllerPowerCycle != 0) {
                    size += 2 + pb::CodedOutputStream.ComputeUInt32Size(ControllerPowerCycle);
                  }
                  if (PowerOnMilliseconds != 0L) {
                    size += 2 + pb::CodedOutputStream.ComputeInt64Size(PowerOnMilliseconds);
                  }
                  if (controllerTimestamp_ != null) {
                    size += 2 + pb::CodedOutputStream.ComputeMessageSize(ControllerTimestamp);
                  }
                  if (_unknownFields != null) {
                    size += _unknownFields.CalculateSize();
                  }
                  return size;
                }

                /// <summary>
                /// Non-zero scalars overwrite, and a present timestamp merges into the existing
                /// one; zero values in the source are skipped.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public void MergeFrom(ControllerResetInfo other) {
                  if (other == null) {
                    return;
                  }
                  if (other.ControllerId != 0) {
                    ControllerId = other.ControllerId;
                  }
                  if (other.FirmwareActivation != 0) {
                    FirmwareActivation = other.FirmwareActivation;
                  }
                  if (other.OperationInProgress != 0) {
                    OperationInProgress = other.OperationInProgress;
                  }
                  if (other.ControllerPowerCycle != 0) {
                    ControllerPowerCycle = other.ControllerPowerCycle;
                  }
                  if (other.PowerOnMilliseconds != 0L) {
                    PowerOnMilliseconds = other.PowerOnMilliseconds;
                  }
                  if (other.controllerTimestamp_ != null) {
                    if (controllerTimestamp_ == null) {
                      ControllerTimestamp = new global::Google.Protobuf.WellKnownTypes.Timestamp();
                    }
                    ControllerTimestamp.MergeFrom(other.ControllerTimestamp);
                  }
                  _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
                }

                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
                public void MergeFrom(pb::CodedInputStream input) {
                  input.ReadRawMessage(this);
                }
                /// <summary>
                /// ReadTag returns the decoded tag value, so the two-byte sequence 128, 1 arrives
                /// as 128 and 136, 1 as 136.
                /// </summary>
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
                        ControllerId = input.ReadInt32();
                        break;
                      }
                      case 16: {
                        FirmwareActivation = input.ReadInt32();
                        break;
                      }
                      case 24: {
                        OperationInProgress = input.ReadInt32();
                        break;
                      }
                      // The switch uses tag values, not raw bytes, so one case covers the whole
                      // two-byte tag written for field 16.
                      case 128: {
                        ControllerPowerCycle = input.ReadUInt32();
                        break;
                      }
                      case 136: {
                        PowerOnMilliseconds = input.ReadInt64();
                        break;
                      }
                      // Tag 146 is field 18 as a length-delimited message; a repeated occurrence
                      // merges into the existing timestamp.
                      case 146: {
                        if (controllerTimestamp_ == null) {
                          ControllerTimestamp = new global::Google.Protobuf.WellKnownTypes.Timestamp();
                        }
                        input.ReadMessage(ControllerTimestamp);
                        break;
                      }
                    }
                  }
                }
              }

            }
            #endregion

          }

          public sealed partial class NvmHardwareErrorEvent : pb::IMessage<NvmHardwareErrorEvent>
              , pb::IBufferMessage
          {
            /// <summary>
            /// Static parser for the NVM hardware error body.
            /// </summary>
            private static readonly pb::MessageParser<NvmHardwareErrorEvent> _parser = new pb::MessageParser<NvmHardwareErrorEvent>(() => new NvmHardwareErrorEvent());
            private pb::UnknownFieldSet _unknownFields;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static pb::MessageParser<NvmHardwareErrorEvent> Parser { get { return _parser; } }

            /// <summary>
            /// Sixth nested type of PersistentEvent's descriptor.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static pbr::MessageDescriptor Descriptor {
              get { return global::Torritix.Serdes.Nvme.PersistentEvent.Descriptor.NestedTypes[5]; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            pbr::MessageDescriptor pb::IMessage.Descriptor {
              get { return Descriptor; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public NvmHardwareErrorEvent() {
              OnConstruction();
            }

            partial void OnConstruction();

            /// <summary>
            /// Copies the header (cloned), the event code, and the oneof payload only when
            /// UnsafeShutdown is active; with the oneof at None, the copy stays at None too.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public NvmHardwareErrorEvent(NvmHardwareErrorEvent other) : this() {
              header_ = other.header_ != null ? other.header_.Clone() : null;
              eventCode_ = other.eventCode_;
              switch (other.AdditionalHardwareErrorInfoCase) {
                case AdditionalHardwareErrorInfoOneofCase.UnsafeShutdown:
                  // The ByteString is assigned, not cloned, which is enough because ByteString
                  // contents cannot be changed after creation.
                  UnsafeShutdown = other.UnsafeShutdown;
                  break;
              }

              _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public NvmHardwareErrorEvent Clone() {
              return new NvmHardwareErrorEvent(this);
            }

            /// <summary>Field number for the "header" field.</summary>
            public const int HeaderFieldNumber = 1;
            private global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header header_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header Header {
              get { return header_; }
              set {
                header_ = value;
              }
            }

            /// <summary>Field number for the "event_code" field.</summary>
            public const int EventCodeFieldNumber = 2;
            /// <summary>
            /// Defaults to Unknown (0), which is not written and not copied by MergeFrom.
            /// </summary>
            private global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent.Types.NvmHardwareErrorEventCode eventCode_ = global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent.Types.NvmHardwareErrorEventCode.Unknown;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent.Types.NvmHardwareErrorEventCode EventCode {
              get { return eventCode_; }
              set {
                eventCode_ = value;
              }
            }

            /// <summary>Field number for the "unsafe_shutdown" field.</summary>
            public const int UnsafeShutdownFieldNumber = 38;
            /// <summary>
            /// Field 38 inside the "additional_hardware_error_info" oneof. The getter returns
            /// ByteString.Empty when the member is not set, so an unset member and a set empty one
            /// look the same through it; check AdditionalHardwareErrorInfoCase to tell them apart.
            /// Any non-null value, including an empty one, sets the case, and null throws
            /// ArgumentNullException.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public pb::ByteString UnsafeShutdown {
              get { return additionalHardwareErrorInfoCase_ == AdditionalHardwareErrorInfoOneofCase.UnsafeShutdown ? (pb::ByteString) additionalHardwareErrorInfo_ : pb::ByteString.Empty; }
              set {
                additionalHardwareErrorInfo_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
                additionalHardwareErrorInfoCase_ = AdditionalHardwareErrorInfoOneofCase.UnsafeShutdown;
              }
            }

            /// <summary>
            /// Storage for the oneof payload; only the UnsafeShutdown accessors read or write it.
            /// </summary>
            private object additionalHardwareErrorInfo_;
            /// <summary>Enum of possible cases for the "additional_hardware_error_info" oneof.</summary>
            public enum AdditionalHardwareErrorInfoOneofCase {
              None = 0,
              UnsafeShutdown = 38,
            }
            /// <summary>
            /// Starts at None, so no payload is written until UnsafeShutdown is assigned.
            /// </summary>
            private AdditionalHardwareErrorInfoOneofCase additionalHardwareErrorInfoCase_ = AdditionalHardwareErrorInfoOneofCase.None;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public AdditionalHardwareErrorInfoOneofCase AdditionalHardwareErrorInfoCase {
              get { return additionalHardwareErrorInfoCase_; }
            }

            /// <summary>
            /// The only way to take the oneof back to None, since UnsafeShutdown refuses null.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public void ClearAdditionalHardwareErrorInfo() {
              additionalHardwareErrorInfoCase_ = AdditionalHardwareErrorInfoOneofCase.None;
              additionalHardwareErrorInfo_ = null;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public override bool Equals(object other) {
              return Equals(other as NvmHardwareErrorEvent);
            }

            /// <summary>
            /// ByteString's != operator compares contents. The case comparison that follows
            /// separates "set to empty bytes" from "not set", which the getter alone cannot.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public bool Equals(NvmHardwareErrorEvent other) {
              if (ReferenceEquals(other, null)) {
                return false;
              }
              if (ReferenceEquals(other, this)) {
                return true;
              }
              if (!object.Equals(Header, other.Header)) return false;
              if (EventCode != other.EventCode) return false;
              if (UnsafeShutdown != other.UnsafeShutdown) return false;
              if (AdditionalHardwareErrorInfoCase != other.AdditionalHardwareErrorInfoCase) return false;
              return Equals(_unknownFields, other._unknownFields);
            }

            /// <summary>
            /// An active payload adds its hash, and the case number (38 or 0) is mixed in as well,
            /// so set and unset states hash differently even for empty bytes.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public override int GetHashCode() {
              int hash = 1;
              if (header_ != null) hash ^= Header.GetHashCode();
              if (EventCode != global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent.Types.NvmHardwareErrorEventCode.Unknown) hash ^= EventCode.GetHashCode();
              if (additionalHardwareErrorInfoCase_ == AdditionalHardwareErrorInfoOneofCase.UnsafeShutdown) hash ^= UnsafeShutdown.GetHashCode();
              hash ^= (int) additionalHardwareErrorInfoCase_;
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
            /// <summary>
            /// A set empty payload is still written, as a tag followed by length 0. Field 38 with
            /// wire type 2 gives (38 &lt;&lt; 3) | 2 = 306, sent as the varint bytes 178, 2: 306 -
            /// 256 = 50, and 50 | 128 = 178, then 306 &gt;&gt; 7 = 2.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
              if (header_ != null) {
                output.WriteRawTag(10);
                output.WriteMessage(Header);
              }
              if (EventCode != global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent.Types.NvmHardwareErrorEventCode.Unknown) {
                output.WriteRawTag(16);
                output.WriteEnum((int) EventCode);
              }
              if (additionalHardwareErrorInfoCase_ == AdditionalHardwareErrorInfoOneofCase.UnsafeShutdown) {
                output.WriteRawTag(178, 2);
                output.WriteBytes(UnsafeShutdown);
              }
              if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
              }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public int CalculateSize() {
              int size = 0;
              if (header_ != null) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
              }
              if (EventCode != global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent.Types.NvmHardwareErrorEventCode.Unknown) {
                size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) EventCode);
              }
              if (additionalHardwareErrorInfoCase_ == AdditionalHardwareErrorInfoOneofCase.UnsafeShutdown) {
                // Adds 2 for the two-byte tag plus the length prefix and byte count; an empty
                // payload therefore costs 3 bytes.
                size += 2 + pb::CodedOutputStream.ComputeBytesSize(UnsafeShutdown);
              }
              if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
              }
              return size;
            }

            /// <summary>
            /// The header merges, a non-Unknown event code overwrites, and an active payload in the
            /// source replaces this one's bytes wholesale instead of joining them.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public void MergeFrom(NvmHardwareErrorEvent other) {
              if (other == null) {
                return;
              }
              if (other.header_ != null) {
                if (header_ == null) {
                  Header = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header();
                }
                Header.MergeFrom(other.Header);
              }
              if (other.EventCode != global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent.Types.NvmHardwareErrorEventCode.Unknown) {
                EventCode = other.EventCode;
              }
              switch (other.AdditionalHardwareErrorInfoCase) {
                case AdditionalHardwareErrorInfoOneofCase.UnsafeShutdown:
                  UnsafeShutdown = other.UnsafeShutdown;
                  break;
              }

              _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public void MergeFrom(pb::CodedInputStream input) {
              input.ReadRawMessage(this);
            }
            /// <summary>
            /// Tag 306 is the decoded value of the bytes 178, 2; a repeated occurrence keeps the
            /// last payload read.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
              uint tag;
              while ((tag = input.ReadTag()) != 0) {
              switch(tag) {
                  default:
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                  case 10: {
                    if (header_ == null) {
                      Header = new global::Torritix.Serdes.Nvme.PersistentEvent.Types.Header();
                    }
                    input.ReadMessage(Header);
                    break;
                  }
                  case 16: {
                    EventCode = (global::Torritix.Serdes.Nvme.PersistentEvent.Types.NvmHardwareErrorEvent.Types.NvmHardwareErrorEventCode) input.ReadEnum();
                    break;
                  }
                  case 306: {
                    UnsafeShutdown = input.ReadBytes();
                    break;
                  }
                }
              }
            }

            #region Nested types
            /// <summary>Container for nested types declared in the NvmHardwareErrorEvent message type.</summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
            public static partial class Types {
              /// <summary>
              /// Event codes for the NVM hardware error body, with 0 as the unset default.
              /// OriginalName keeps the schema names for JSON output, and parsing stores unlisted
              /// integers unchanged through the cast.
              /// </summary>
              public enum NvmHardwareErrorEventCode {
                [pbr::OriginalName("NVM_HARDWARE_ERROR_EVENT_CODE_UNKNOWN")] Unknown = 0,
                [pbr::OriginalName("NVM_HARDWARE_ERROR_EVENT_CODE_PCIE_CORRECTABLE_ERROR")] PcieCorrectableError = 1,
                [pbr::OriginalName("NVM_HARDWARE_ERROR_EVENT_CODE_PCIE_UNCORRECTABLE_NON_FATAL_ERROR")] PcieUncorrectableNonFatalError = 2,
                [pbr::OriginalName("NVM_HARDWARE_ERROR_EVENT_CODE_PCIE_UNCORRECTABLE_FATAL_ERROR")] PcieUncorrectableFatalError = 3,
                [pbr::OriginalName("NVM_HARDWARE_ERROR_EVENT_CODE_PCIE_LINK_STATUS_CHANGE")] PcieLinkStatusChange = 4,
                [pbr::OriginalName("NVM_HARDWARE_ERROR_EVENT_CODE_PCIE_LINK_NOT_ACTIVE")] PcieLinkNotActive = 5,
                [pbr::OriginalName("NVM_HARDWARE_ERROR_EVENT_CODE_CRITICAL_WARNING_CONDITION")] CriticalWarningCondition = 6,
                [pbr::OriginalName("NVM_HARDWARE_ERROR_EVENT_CODE_ENDURANCE_GROUP_CRITICAL_WARNING_CONDITION")] EnduranceGroupCriticalWarningCondition = 7,
                [pbr::OriginalName("NVM_HARDWARE_ERROR_EVENT_CODE_UNSAFE_SHUTDOWN")] UnsafeShutdown = 8,
                [pbr::OriginalName("NVM_HARDWARE_ERROR_EVENT_CODE_CONTROLLER_FATAL_STATUS")] ControllerFatalStatus = 9,
                [pbr::OriginalName("NVM_HARDWARE_ERROR_EVENT_CODE_MEDIA_AND_DATA_INTEGRITY_STATUS")] MediaAndDataIntegrityStatus = 10,
              }

            }
            #endregion

          }

          #endregion

        }
        #endregion

    }

#endregion
}

#endregion Designer generated code
