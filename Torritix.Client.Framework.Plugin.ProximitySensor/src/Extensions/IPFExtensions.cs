using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;

[ExcludeFromCodeCoverage]
internal sealed class IPFExtensions
{
    #region fields declaration
    
    private static readonly ILog _Logger = LogManager.GetLogger(typeof(IPFExtensions));
    #endregion

    #region Constants

    /// <summary>
    /// The IPF_CORE_SDK_DLL_PATH value.
    /// </summary>
    private const string IPF_CORE_SDK_DLL_PATH = "ipfcoresdk.dll";

    /// <summary>
    /// Revision 1 is the only revision the session structure accepts.
    /// </summary>
    private const int IPF_SESSIONINFO_REVISION_V1 = 1;

    /// <summary>
    /// The session-create call returns -1, not zero, as its failure handle.
    /// </summary>
    private static readonly IntPtr IPF_INVALID_SESSION = new IntPtr(-1);

    #endregion Constants

    #region OS API Signature

    /// <summary>
    /// Session information structure definition for IpfCore_SessionCreate.
    /// Brief:
    ///     IPF_SESSIONINFO
    /// Details:
    ///     Session information.
    /// </summary>
    private struct IpfSessionInfo
    {
        /// <summary>
        /// Struct definition revision(currently only 1 is allowed).
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public uint Revision;

        /// <summary>
        /// Application name, must be NULL-ended ANSI string.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string AppName;

        /// <summary>
        /// Application version, must be NULL-ended ANSI string.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string AppVersion;

        /// <summary>
        /// Application description, must be NULL-ended ANSI string, could be empty.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string AppDescription;

        /// <summary>
        /// Application introduce, must be NULL-ended ANSI string, could be empty.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string AppIntro;

        /// <summary>
        /// Proxy server address, must be NULL-ended ANSI string, could be empty.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string ServerAddr;

        /// <summary>
        /// Sdk version[Output], 20 chars at least.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string SdkVersion;
    }

    /// <summary>
    /// Initialize IPF framework SDK.
    /// </summary>
    /// <returns>Returns RETURN_IPFCORE_SUCCESS or other error code.</returns>
    [DllImport(IPF_CORE_SDK_DLL_PATH)]
    public static extern ReturnCodes IpfCore_Init();

    /// <summary>
    /// Cleanup IPF framework SDK.
    /// </summary>
    /// <returns>Returns RETURN_IPFCORE_SUCCESS or other error code.</returns>
    [DllImport(IPF_CORE_SDK_DLL_PATH)]
    private static extern ReturnCodes IpfCore_Exit();

    /// <summary>
    /// Create session with IPF framework SDK.
    /// </summary>
    /// <returns>Returns IPF_INVALID_SESSION(failed) or session handle(success).</returns>
    [DllImport(IPF_CORE_SDK_DLL_PATH)]
    private static extern IntPtr IpfCore_SessionCreate(
        ref IpfSessionInfo sessionInfo);

    /// <summary>
    /// Destroy session with IPF framework SDK.
    /// </summary>
    /// <param name="pSession">Session handle.</param>
    /// <returns>Returns RETURN_IPFCORE_SUCCESS or other error code.</returns>
    [DllImport(IPF_CORE_SDK_DLL_PATH)]
    private static extern ReturnCodes IpfCore_SessionDestroy(
        [In] IntPtr pSession);

    #endregion OS API Signature

    #region Internals

    /// <summary>
    /// Determines whether this instance is ipf installed.
    /// </summary>
    /// <returns>True, if ipf is installed; else false.</returns>
    internal static bool IsIPFInstalled()
    {
        _Logger.Info("Starting to enter the validation to see if IPF is installed on the device.");
        try
        {
            // A missing ipfcoresdk.dll surfaces here as DllNotFoundException, which the catch
            // turns into a warning and false.
            ReturnCodes ret
                    = IpfCore_Init();

            _Logger.Info($"The return value is '{ret}' after validating if IPF is installed.");

            if (ret == ReturnCodes.RETURN_IPFCORE_SUCCESS)
            {
                // The version is read between Init and Exit because a session can only be created
                // while the SDK is initialised.
                _Logger.Info($"IPF SDK version: {GetSdkVersionFromSessionOrDefault()}.");
                // Exit runs only after a successful Init. If Init succeeds but the call above
                // throws, Exit is skipped.
                IpfCore_Exit();
                return true;
            }
        }
        catch (Exception ex)
        {
            _Logger.Warn("IsIPFInstalled() Exception occurred!!", ex);
        }

        _Logger.Error("IPF is not installed on the current platform.");
        return false;
    }

    /// <summary>
    /// This returns null when the SDK is absent, fails to initialise, or reports a version that
    /// cannot be parsed.
    /// </summary>
    public static Version? GetIpfSdkVersionOrDefault()
    {
        Version? version = null;
        try
        {
            ReturnCodes ret = IpfCore_Init();

            _Logger.Info($"GetIpfSdkVersionOrDefault() The return value of IpfCore_Init: '{ret}'");

            if (ret == ReturnCodes.RETURN_IPFCORE_SUCCESS)
            {
                version = GetSdkVersionFromSessionOrDefault();
                IpfCore_Exit();
            }
        }
        catch (Exception ex)
        {
            _Logger.Warn("GetIpfSdkVersionOrDefault() Exception occurred!!", ex);
        }
        return version;
    }

    private static Version? GetSdkVersionFromSessionOrDefault()
    {
        var sessionInfo = new IpfSessionInfo
        {
            Revision = IPF_SESSIONINFO_REVISION_V1 // Make sure we use supported version.
        };
        Version? version = null;

        try
        {
            // SdkVersion is an output field that the SDK fills in the struct passed by ref. The
            // other string fields are left null.
            var session = IpfCore_SessionCreate(ref sessionInfo);

            if (session != IPF_INVALID_SESSION)
            {
                // new Version throws on a null or malformed string. That exception is caught
                // below, so the session is not destroyed in that case.
                version = new Version(sessionInfo.SdkVersion);
                _Logger.Info($"GetSdkVersionFromSessionOrDefault() version: {sessionInfo.SdkVersion}");

                IpfCore_SessionDestroy(session);
            }
            else
            {
                _Logger.Warn("GetSdkVersionFromSessionOrDefault() Cannot create session with IPF.");
            }
        }
        catch (Exception ex)
        {
            _Logger.Warn("GetSdkVersionFromSessionOrDefault() Exception occurred!!", ex);
        }
        
        return version;
    }

    #endregion Internals
}
