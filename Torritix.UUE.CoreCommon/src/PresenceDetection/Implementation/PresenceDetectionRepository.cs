/*
 * Answers presence-sensor capability questions by combining three proximity-sensor queries
 * (platform, sensor category and sensor type), a repository read-only check and a native Windows
 * biometric query. Each sensor query runs inside its own try block, logs any failure and returns a
 * fallback, either Unknown or an empty string. The boolean properties therefore never see
 * exceptions from these queries; they get true or false depending on how the fallback compares.
 * Nothing is cached: every property read calls the sensor again, and ReInitialize swaps in a fresh
 * sensor from the repository.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceModel;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;

namespace Torritix.UUE.CoreCommon.PresenceDetection.Implementation;

public class PresenceDetectionRepository : IPresenceDetectionRepository
{
    private readonly IRepository _repository;
    private readonly ILog _log;
    private IProximitySensor _proximitySensor;

    public PresenceDetectionRepository(IRepository repository, ILog log)
    {
        _repository = repository;
        _log = log;
        _proximitySensor = repository.GetConfiguration<IProximitySensor>();
    }

    public string UpdSensorType => GetSensorType();

    /// <summary>
    /// The Lazy is always non-null, so the pattern only tests Value, which runs the sensor call
    /// inside the try. A null sensor or a null result is logged and gives an empty string.
    /// </summary>
    private string GetSensorType()
    {
        try
        {
            var sensorType = new Lazy<SensorType?>(() => _proximitySensor?.GetSensorType());
            if (sensorType is not null and { Value: not null })
            {
                return sensorType.Value.GetValueOrDefault().ToString();
            }

            _log.Error($"Proximity: {nameof(GetSensorType)}. Sensor type is null.");
            return string.Empty;
        }
        catch (EndpointNotFoundException)
        {
            _log.Error($"Proximity: {nameof(GetSensorType)}. DO is not running.");
        }
        catch (Exception e)
        {
            _log.Error(e, $"Proximity: {nameof(GetSensorType)} failed.");
        }

        return string.Empty;
    }

    /// <summary>
    /// Short-circuits, so the category is queried only when the platform is TGL.
    /// </summary>
    public bool IsTGLWithInternalSensorAndExternalToF =>
        GetPlatform() == PlatformType.TGL &&
        GetSensorCategory() == SensorCategory.External;

    public bool IsExternalWebCamConnectedOnAdl =>
        GetPlatform() == PlatformType.ADL &&
        GetSensorCategory() == SensorCategory.External;

    /// <summary>
    /// Unknown, which is returned when the category query fails, also counts as connected here.
    /// </summary>
    public bool IsExternalSensorConnected =>
        GetSensorCategory() != SensorCategory.None;

    /// <summary>
    /// A failed type query returns an empty string, which equals no member name, so the camera
    /// checks come out false.
    /// </summary>
    public bool IsShownCameraBasedOption =>
        GetSensorType() == SensorType.Onboard_Camera.ToString();

    /// <summary>
    /// On a failed category query, Unknown passes the first test. A failed read-only check defaults
    /// to true, which hides the option.
    /// </summary>
    public bool IsShownExternalMonitorOption =>
        GetSensorCategory() != SensorCategory.Internal && !TryGetSettingIsReadOnly("IProximitySensor.EnableWithExternalMonitor", true);

    public bool IsSupportCameraBased =>
        GetSensorType() == SensorType.Onboard_Camera.ToString() && !IsTGLWithInternalSensorAndExternalToF;

    /// <summary>
    /// May call the sensor twice, once for each comparison; an onboard camera stops at the first.
    /// </summary>
    public bool IsSupportCameraVision =>
        GetSensorType() == SensorType.Onboard_Camera.ToString() || GetSensorType() == SensorType.External_Camera.ToString();

    /// <summary>
    /// Requires camera vision, the ADL platform and a category of None or External; Unknown and
    /// Internal both give false.
    /// </summary>
    public bool IsSupportOnlookerDetect =>
        IsSupportCameraVision &&
        GetPlatform() == PlatformType.ADL &&
        GetSensorCategory() is SensorCategory.None or SensorCategory.External;

    public bool IsWindowsHelloFaceEnrolled => WindowsFacialRecognitionEnrolled();

    /// <summary>
    /// With no sensor, the call is skipped; sensor exceptions are not caught here.
    /// </summary>
    public void SetOnboardingCompleted(bool status)
    {
        _proximitySensor?.SetOnboardingCompletionStatus(status);
    }

    /// <summary>
    /// Uses the same Lazy pattern as GetSensorType, with Unknown as the fallback for a null or
    /// failed result; GetSensorCategory below works the same way.
    /// </summary>
    private PlatformType GetPlatform()
    {
        try
        {
            var platform = new Lazy<PlatformType?>(() => _proximitySensor?.GetPlatform());
            if (platform is null or { Value: null })
            {
                _log.Error($"Proximity: {nameof(GetPlatform)}. Platform is null.");
                return PlatformType.Unknown;
            }

            return platform.Value.GetValueOrDefault();
        }
        catch (EndpointNotFoundException)
        {
            _log.Error($"Proximity: {nameof(GetPlatform)}. DO is not running.");
        }
        catch (Exception e)
        {
            _log.Error(e, $"Proximity: {nameof(GetPlatform)} failed.");
        }

        return PlatformType.Unknown;
    }

    private SensorCategory GetSensorCategory()
    {
        try
        {
            var category = new Lazy<SensorCategory?>(() => _proximitySensor?.GetSensorCategory());
            if (category is null or { Value: null })
            {
                _log.Error($"Proximity: {nameof(GetSensorCategory)}. Sensor Category is null.");
                return SensorCategory.Unknown;
            }

            return category.Value.GetValueOrDefault();
        }
        catch (EndpointNotFoundException)
        {
            _log.Error($"Proximity: {nameof(GetSensorCategory)}. DO is not running.");
        }
        catch (Exception e)
        {
            _log.Error(e, $"Proximity: {nameof(GetSensorCategory)} failed.");
        }

        return SensorCategory.Unknown;
    }

    [ExcludeFromCodeCoverage]
    public void ReInitialize()
    {
        _repository.ResetConfiguration();
        _proximitySensor = _repository.GetConfiguration<IProximitySensor>();
    }

    /// <summary>
    /// Returns false when the sensor reports no sensors. Otherwise it returns true only if the
    /// first sensor's manufacturer name lacks a fixed substring, compared ignoring case. Exceptions
    /// give false.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private bool CanShowOnLookerDetection()
    {
        try
        {
            var systemInfo = _proximitySensor.GetSystemInfo();
            if (systemInfo == null || systemInfo.Sensors == null || systemInfo.Sensors.Count <= 0)
            {
                return false;
            }

            _log.Info("Manufacturer name : " + systemInfo.Sensors.First().Manufacturer);
            return !systemInfo.Sensors.First().Manufacturer.Contains("intel", StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception e)
        {
            _log.Error(e, "Error Occurred : Proximity Sensor - GetSystemInfo.");
        }

        return false;
    }

    /// <summary>
    /// Queries the repository twice, once for the log line and once for the result; a null answer
    /// or an exception yields defaultValue.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private bool TryGetSettingIsReadOnly(string settingName, bool defaultValue)
    {
        try
        {
            var readOnly = _repository.IsSettingsReadOnly(settingName);
            _log.Info($"Proximity: {nameof(TryGetSettingIsReadOnly)}. {settingName} IsSettingsReadOnly - {readOnly}, Default Value - {defaultValue}.");
            return _repository.IsSettingsReadOnly(settingName) ?? defaultValue;
        }
        catch (Exception e)
        {
            _log.Error(e, "Proximity: TryGetSettingIsReadOnly failed.");
        }

        return defaultValue;
    }

    [ExcludeFromCodeCoverage]
    private bool WindowsFacialRecognitionEnrolled()
    {
        try
        {
            var user = WindowsIdentity.GetCurrent().User;
            if (user != null)
            {
                // The buffer holds a 32-bit 3 at offset 0, the SID length at offset 4 (both in
                // machine byte order), then the SID itself. For example, a 28-byte SID gives a
                // 36-byte buffer.
                var userSidBinary = new byte[8 + user.BinaryLength];
                BitConverter.GetBytes(3).CopyTo(userSidBinary, 0);
                BitConverter.GetBytes(user.BinaryLength).CopyTo(userSidBinary, 4);
                user.GetBinaryForm(userSidBinary, 8);

                // The buffer is pinned so the native call gets a fixed address, and the handle is
                // released right after the call.
                var userSidHandle = GCHandle.Alloc(userSidBinary, GCHandleType.Pinned);
                var biometricType = WinBioBiometricType.NotAvailable;
                var status = WinBioGetEnrolledFactors(userSidHandle.AddrOfPinnedObject(), out biometricType);
                userSidHandle.Free();

                // Counts as enrolled only when the call returns status 0 and the reported factors
                // include the FacialFeatures flag.
                if (status == 0 && biometricType.HasFlag(WinBioBiometricType.FacialFeatures))
                {
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            _log.Error(e, "WindowsFacialRecognitionEnrolled: Failed to get enrolled facial features.");
        }

        return false;
    }

    [Flags]
    internal enum WinBioBiometricType : uint
    {
        NotAvailable = 0,
        FacialFeatures = 2
    }

    /// <summary>
    /// This is a native Windows Biometric Framework export that returns a status code and writes
    /// the enrolled factors.
    /// </summary>
    [DllImport("winbio.dll", SetLastError = true)]
    internal static extern uint WinBioGetEnrolledFactors(nint identity, out WinBioBiometricType enrolledFactors);
}
