using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.FrameworkCore.Serialization;

namespace Torritix.Enterprise.Client.Framework.Contract.Settings
{
    /// <summary>
    /// A dotted settings name, e.g. "IPrivacy.SafeScreen".
    /// </summary>
    public sealed class SettingsName : IEquatable<SettingsName>
    {
        public const char Separator = '.';

        public SettingsName(string invariant)
        {
            Invariant = invariant ?? string.Empty;
        }

        public static SettingsName Combine(SettingsName parent, string name) => new SettingsName(parent == null || parent.Invariant.Length == 0 ? name : parent.Invariant + Separator + name);

        public string Invariant { get; }

        public static readonly SettingsName ITelemetryState = new SettingsName("ITelemetry.State");

        public static readonly SettingsName IToastGlobalNotification = new SettingsName("IToast.GlobalNotification");

        // The ProximitySensor settings that its metadata handler switches on.
        public const string CameraBasedDetection = nameof(CameraBasedDetection);
        public const string OnlookerDetection = nameof(OnlookerDetection);
        public const string LookAwayDetect = nameof(LookAwayDetect);
        public const string EnableWithExternalMonitor = nameof(EnableWithExternalMonitor);

        public string[] Parts => Invariant.Split(Separator);

        public int PartCount => Parts.Length;

        public string FirstPart => Parts[0];

        public string LastPart => Parts[Parts.Length - 1];

        public string this[int index] => Parts[index];

        public static implicit operator SettingsName(string name) => name == null ? null : new SettingsName(name);

        public static implicit operator string(SettingsName name) => name?.Invariant;

        public bool Equals(SettingsName other) => other != null && string.Equals(Invariant, other.Invariant, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as SettingsName);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Invariant);

        public override string ToString() => Invariant;
    }

    /// <summary>
    /// A value with its invariant form (what code compares) and the text shown to a user.
    /// </summary>
    public class DisplayableValue<T>
    {
        public DisplayableValue(T invariant, string text = null)
        {
            Invariant = invariant;
            Text = text ?? invariant?.ToString();
        }

        public T Invariant { get; }

        public string Text { get; }

        public string Localized => Text;

        public override string ToString() => Text;
    }

    /// <summary>
    /// What a client sees of a setting: friendly name, the values it may take and its flags.
    /// </summary>
    public class SettingsBaseItemMetadata : Torritix.Obviria.Configuration.ConfigMetadata
    {
        /// <summary>
        /// For the config storage, which makes metadata with no arguments and then deserializes it.
        /// </summary>
        public SettingsBaseItemMetadata()
        {
            IsAccessible = true;
        }

        public SettingsBaseItemMetadata(string friendlyName = null, string[] possibleValues = null, bool invariant = false, bool refresh = false, bool readOnly = false, bool isHidden = false, bool isLocked = false, bool isAccessible = true)
        {
            IsLocked = isLocked;
            IsAccessible = isAccessible;
            FriendlyName = friendlyName;
            SupportedValues = possibleValues;
            IsInvariant = invariant;
            Refresh = refresh;
            IsReadOnly = readOnly;
            IsHidden = isHidden;
        }

        /// <summary>
        /// Metadata that offers these options (supported values), locked or not.
        /// </summary>
        public SettingsBaseItemMetadata(string[] options, bool isLocked = false)
        {
            SupportedValues = options;
            IsLocked = isLocked;
        }

        /// <summary>
        /// Metadata that only says whether the setting is locked.
        /// </summary>
        public SettingsBaseItemMetadata(bool isLocked)
        {
            IsLocked = isLocked;
        }

        public string FriendlyName { get; set; }

        public string Description { get => FriendlyName; set => FriendlyName = value; }

        public string[] SupportedValues { get; set; }

        public string[] Options { get => SupportedValues; set => SupportedValues = value; }

        /// <summary>
        /// Shown to enterprise (managed) clients only.
        /// </summary>
        public bool EnterpriseOnly { get; set; }

        /// <summary>
        /// Locked for enterprise (managed) clients.
        /// </summary>
        public bool EnterpriseLocked { get; set; }

        /// <summary>
        /// The value is kept when the metadata changes.
        /// </summary>
        public bool KeepValue { get; set; }

        /// <summary>
        /// An invariant setting is internal to its plugin: it is not offered to clients to change.
        /// </summary>
        public bool IsInvariant { get; set; }

        public bool IsInternal => IsInvariant;

        public bool Refresh { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsLocked { get; set; }

        public bool IsHidden { get; set; }

        /// <summary>
        /// Whether a client may reach the setting (a setting its hardware can't serve is not).
        /// </summary>
        public bool IsAccessible { get; set; }

        public override void Serialize(ISelfSerializer objWriter)
        {
            objWriter.Write(nameof(FriendlyName), FriendlyName ?? string.Empty);
            objWriter.Write(nameof(IsInvariant), IsInvariant);
            objWriter.Write(nameof(Refresh), Refresh);
            objWriter.Write(nameof(IsReadOnly), IsReadOnly);
            objWriter.Write(nameof(IsLocked), IsLocked);
            objWriter.Write(nameof(IsHidden), IsHidden);
            objWriter.Write(nameof(SupportedValues) + "Given", SupportedValues != null);
            objWriter.Write(nameof(SupportedValues), SupportedValues ?? Array.Empty<string>(), (writer, name, value) => writer.Write(name, value));
        }

        public override void Deserialize(ISelfDeserializer objReader)
        {
            FriendlyName = objReader.ReadString(nameof(FriendlyName));
            IsInvariant = objReader.ReadBoolean(nameof(IsInvariant));
            Refresh = objReader.ReadBoolean(nameof(Refresh));
            IsReadOnly = objReader.ReadBoolean(nameof(IsReadOnly));
            IsLocked = objReader.ReadBoolean(nameof(IsLocked));
            IsHidden = objReader.ReadBoolean(nameof(IsHidden));
            SupportedValues = objReader.ReadBoolean(nameof(SupportedValues) + "Given")
                ? objReader.ReadCollection(nameof(SupportedValues), () => new List<string>(), (reader, name) => reader.ReadString(name)).ToArray()
                : null;
        }
    }

    public class SettingsItem
    {
        public SettingsItem(SettingsName name, DisplayableValue<object> value, SettingsBaseItemMetadata metadata)
        {
            Name = name;
            Value = value;
            Metadata = metadata;
        }

        public SettingsName Name { get; }

        public DisplayableValue<object> Value { get; }

        public SettingsBaseItemMetadata Metadata { get; }

        public override string ToString() => $"{Name} = {Value}";
    }

    public enum ValueSetState
    {
        Immediate,
        RebootRequired,
        Unsetable,
    }

    /// <summary>
    /// The result of a settings change: success (with how the value took effect), failure, read-only or cancelled.
    /// </summary>
    public abstract class SettingsChangeResult : Result
    {
        public static SettingsChangeResult Success(ValueSetState state = ValueSetState.Immediate) => new SuccessChangeResult(state);

        public static SettingsChangeResult Fail(FailCode failCode, DisplayableValue<string> reason = null) => new FailChangeResult(failCode, reason);

        public static SettingsChangeResult ReadOnly() => new ReadOnlyChangeResult();

        public static SettingsChangeResult Cancel(DisplayableValue<string> reason = null) => new CancelChangeResult(reason);
    }

    public class SuccessChangeResult : SettingsChangeResult
    {
        public SuccessChangeResult(ValueSetState state = ValueSetState.Immediate)
        {
            State = state;
        }

        public ValueSetState State { get; }
    }

    public class FailChangeResult : SettingsChangeResult
    {
        public FailChangeResult(FailCode failCode, DisplayableValue<string> reason = null)
        {
            FailCode = failCode;
            Reason = reason;
        }

        public FailCode FailCode { get; }

        public DisplayableValue<string> Reason { get; }
    }

    public class ReadOnlyChangeResult : SettingsChangeResult
    {
    }

    public class CancelChangeResult : SettingsChangeResult
    {
        public CancelChangeResult(DisplayableValue<string> reason = null)
        {
            Reason = reason;
        }

        public DisplayableValue<string> Reason { get; }
    }
}
