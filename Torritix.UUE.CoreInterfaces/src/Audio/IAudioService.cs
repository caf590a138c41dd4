using System;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.UUE.CoreInterfaces.Audio.Models;
using Torritix.UUE.CoreInterfaces.Telemetry;

namespace Torritix.UUE.CoreInterfaces.Audio
{
    /// <summary>
    /// defines audio service properties
    /// </summary>
    public interface IAudioService : IFrameworkPlugin
    {
        #region Methods

        /// <summary>
        /// commit a operation to change global power state for all audio devices
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        Task<bool> Set(AudioFeatureType type, bool value);

        /// <summary>
        /// commit a operation to change double value for all audio devices
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        Task<bool> SetAsDouble(AudioFeatureType type, double value);

        /// <summary>
        /// sync operation
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        Task<double> Get(AudioFeatureType type);

        /// <summary>
        /// sync operation to get global power state for all audio devices
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        Task<bool> GetAsBoolean(AudioFeatureType type);

        /// <summary>
        /// sync operation
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        Task<int> GetAsInt(AudioFeatureType type);

        /// <summary>
        /// Gets the current audio driver type.
        /// </summary>
        /// <returns></returns>
        Task<AudioDriverType> GetAudioDriverType();

        /// <summary>
        /// Returns the initialization state of audio service.
        /// </summary>
        /// <returns></returns>
        Task<bool> IsInitialized();

        /// <summary>
        /// Returns the kinds of output devices currently available.
        /// </summary>
        Task<AudioDeviceType[]> GetAvailableAudioOutputDevices();

        Task<AudioPresetType[]> GetAvailableAudioPresets();

        Task<AudioInputType[]> GetOutputDevicePresets();

        /// <summary>
        /// before call this function, user should record voice first
        /// </summary>
        /// <returns></returns>
        Task<AudioDeviceInfo[]> GetEnrolledDevices();

        /// <summary>
        /// Counterpart of GetEnrolledDevices, returning devices that have no voice enrollment.
        /// </summary>
        Task<AudioDeviceInfo[]> GetNotEnrolledDevices();

        /// <summary>
        /// Returns null when no device is recorded as cancelled.
        /// </summary>
        Task<AudioDeviceInfo?> GetCancelledVoiceIsolationDevice();

        /// <summary>
        /// Accepts null, which clears the stored cancelled device.
        /// </summary>
        Task SetCancelledVoiceIsolationDevice(AudioDeviceInfo? audioDeviceInfo);

        /// <summary>
        /// call this to start a new recording process, and return immediately without waiting for the run time result
        /// </summary>
        /// <param name="device"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        /// <remarks>this function will cause Voice Quailty Monitoring being triggered </remarks>
        Task<bool> StartVoiceRecording(AudioDeviceInfo device, AudioVoiceEnrollmentStep step);

        /// <summary>
        /// The cancel flag lets the caller abort a step instead of completing it.
        /// </summary>
        Task<bool> StopVoiceRecording(AudioDeviceInfo device, AudioVoiceEnrollmentStep step, bool cancel);

        Task<bool> DeleteAudioDevice(AudioDeviceInfo device);

        event EventHandler TurnOffVoiceIsolation;

        event EventHandler TurnOffVoiceQualityMonitoring;

        event EventHandler<int> NavigateAudio;

        /// <summary>
        /// Raised for feature changes; the model carries which AudioFeatureType changed and its new
        /// value.
        /// </summary>
        event EventHandler<AudioFeatureChangedValueModel> AudioFeatureValueChanged;
        #endregion
    }
}
