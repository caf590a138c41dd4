/*
 * Reads the Authenticode signatures of one file through the Windows trust API and turns each
 * signer into a SigningInfo. The constructor only checks that the path is non-null and names an
 * existing file, and GetSigningInfo does all the work. It first calls WinVerifyTrust once to
 * verify the file and, where a settings buffer is used, to learn how many secondary signatures
 * exist. It then verifies each signature index in turn, reads the provider data while the
 * verification state is open, and closes that state in a finally block. Each unmanaged buffer is
 * scoped by a using block and released whether the method returns or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Torritix.Obviria.FrameworkCore.Storage;
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;
using static Torritix.Obviria.Interop.Global;

namespace Torritix.Obviria.Verification
{
    /// <summary>
    /// Contains static methods dedicated to provide information about the Authenticode signature.
    /// </summary>
    internal sealed class Authenticode
    {
        /// <summary>
        /// Values for WINTRUST_SIGNATURE_SETTINGS.dwFlags: verify only the signature at dwIndex, or
        /// report the number of secondary signatures in cSecondarySigs.
        /// </summary>
        private const int WSS_VERIFY_SPECIFIC = 1;
        private const int WSS_GET_SECONDARY_SIG_COUNT = 2;
        /// <summary>
        /// Values for WINTRUST_DATA: no UI, revocation checks over the whole chain, a file as the
        /// subject, the three state actions, and a provider flag that limits URL retrieval to the
        /// cache.
        /// </summary>
        private const int WTD_UI_NONE = 2;
        private const int WTD_REVOKE_WHOLECHAIN = 1;
        private const int WTD_CHOICE_FILE = 1;
        private const int WTD_STATEACTION_IGNORE = 0;
        private const int WTD_STATEACTION_VERIFY = 1;
        private const int WTD_STATEACTION_CLOSE = 2;
        private const int WTD_CACHE_ONLY_URL_RETRIEVAL = 0x1000;

        private readonly string _PathName;

        /// <summary>
        /// Initialize an instance of the <see cref="Authenticode"/> class with the specified path name to a file.
        /// </summary>
        /// <param name="strPathName">A path, including the file name, to the file to inspect.</param>
        public Authenticode(string strPathName)
        {
            // Rejects a null path and a path that does not name an existing file, so a constructed
            // instance always refers to a file that existed when it was made.
            if (strPathName == null)
                throw new ArgumentNullException(nameof(strPathName));
            if (File.Exists(strPathName) == false)
                throw new ArgumentException($"File '{strPathName}' does not exists");

            _PathName = strPathName;
        }

        /// <summary>
        /// Gets the signing information about the signed file.
        /// </summary>
        /// <returns>An instance of the <see cref="SigningInfo"/> class which contains the signing information about the signed file.</returns>
        public List<SigningInfo> GetSigningInfo()
        {
            var result = new List<SigningInfo>();

            // The path and the file info are placed in unmanaged memory because WINTRUST_FILE_INFO
            // and WINTRUST_DATA carry pointers rather than managed strings.
            using (var fileName = new HGlobalString(_PathName))
            using (var fileInfo = new HGlobalStructure<WINTRUST_FILE_INFO>(
                value => value.cbStruct,
                new WINTRUST_FILE_INFO
                {
                    pcwszFilePath = fileName,
                    hFile = IntPtr.Zero,
                    pgKnownSubject = IntPtr.Zero
                }))
            {
                // Starts by asking for the secondary signature count; the index and flags are
                // overwritten later for each signature.
                var verifyTrust = new WINTRUST_SIGNATURE_SETTINGS
                {
                    dwIndex = 0,
                    dwFlags = WSS_GET_SECONDARY_SIG_COUNT,
                    cSecondarySigs = 0,
                    dwVerifiedSigIndex = 0,
                    pCryptoPolicy = IntPtr.Zero
                };

                UnmanagedBuffer psettings;
                var version = Environment.OSVersion.Version;

                if (version > new Version(6, 2, 0, 0))
                {
                    psettings = new HGlobalStructure<WINTRUST_SIGNATURE_SETTINGS>(value => value.cbStruct, ref verifyTrust);
                }
                else
                {
                    // Windows 8.1 and below doesn't support settings signature
                    psettings = new HGlobalBuffer(0);
                }

                // psettings is disposed here whichever branch created it.
                using (psettings)
                {
                    // The first verification uses the ignore state action, so it keeps no state
                    // data and nothing has to be closed afterwards.
                    var verifyTrustData = new WINTRUST_DATA
                    {
                        pPolicyCallbackData = IntPtr.Zero,
                        pSIPClientData = IntPtr.Zero,
                        dwUIChoice = WTD_UI_NONE,
                        fdwRevocationChecks = WTD_REVOKE_WHOLECHAIN,
                        dwUnionChoice = WTD_CHOICE_FILE,
                        pFile = fileInfo,
                        dwStateAction = WTD_STATEACTION_IGNORE,
                        hWVTStateData = IntPtr.Zero,
                        pwszURLReference = IntPtr.Zero,
                        dwProvFlags = WTD_CACHE_ONLY_URL_RETRIEVAL,
                        dwUIContext = 0,
                        pSignatureSettings = psettings
                    };

                    using (var pVerifyTrustData = new HGlobalStructure<WINTRUST_DATA>(
                        value => value.cbStruct, ref verifyTrustData))
                    {
                        // Trust verification action WINTRUST_ACTION_GENERIC_VERIFY_V2
                        var actionGuidValue = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

                        using (var actionGuid = new HGlobalBuffer(actionGuidValue.ToByteArray()))
                        {
                            // First pass verifies the file as a whole; a non-zero result is thrown
                            // as an ExternalException carrying the code, which
                            // VerificationProvider turns into false.
                            var errorCode = WinTrust.WinVerifyTrust(
                                INVALID_HANDLE_VALUE,
                                actionGuid,
                                pVerifyTrustData);

                            if (errorCode != 0) // Not signed
                            {
                                throw new ExternalException("WinVerifyTrust failed", errorCode);
                            }
                            else
                            {
                                if (psettings != IntPtr.Zero)
                                {
                                    // WinVerifyTrust wrote cSecondarySigs into the unmanaged copy,
                                    // so it is read back before the count is used; when the
                                    // settings pointer is zero the managed copy keeps 0 and the
                                    // loop runs once.
                                    verifyTrust = ((HGlobalStructure<WINTRUST_SIGNATURE_SETTINGS>)psettings).AsStructure();
                                }

                                // Counts the primary signature plus the secondary ones: for
                                // example, a cSecondarySigs of 1 gives two passes, with indices 0
                                // and 1.
                                var signatures = verifyTrust.cSecondarySigs + 1;
                                for (var i = 0; i < signatures; i++)
                                {
                                    if (psettings != IntPtr.Zero)
                                    {
                                        // Selects signature i and writes the change into the
                                        // unmanaged structure that WINTRUST_DATA points at;
                                        // changing only the managed copy would not reach the API.
                                        verifyTrust.dwIndex = i;
                                        verifyTrust.dwFlags = WSS_VERIFY_SPECIFIC;
                                        ((HGlobalStructure<WINTRUST_SIGNATURE_SETTINGS>)psettings).Update(ref verifyTrust);
                                    }

                                    // The verify state action keeps the state data open so
                                    // provider data can be read after the call; the handle is
                                    // reset because the previous pass closed its own.
                                    verifyTrustData.dwStateAction = WTD_STATEACTION_VERIFY;
                                    verifyTrustData.hWVTStateData = IntPtr.Zero;
                                    pVerifyTrustData.Update(ref verifyTrustData);

                                    errorCode = WinTrust.WinVerifyTrust(
                                        INVALID_HANDLE_VALUE,
                                        actionGuid,
                                        pVerifyTrustData);

                                    // The finally block closes the state data after every pass,
                                    // including a failed one, before any exception leaves the
                                    // loop.
                                    try
                                    {
                                        if (errorCode != 0) // Not signed
                                        {
                                            throw new ExternalException($"WinVerifyTrust for signature index {i}", errorCode);
                                        }
                                        else
                                        {
                                            // Reloads the structure to pick up the hWVTStateData
                                            // handle that WinVerifyTrust stored in unmanaged
                                            // memory.
                                            verifyTrustData = pVerifyTrustData.AsStructure();
                                            var ptr = WinTrust.WTHelperProvDataFromStateData(verifyTrustData.hWVTStateData);
                                            var structProvData = (CRYPT_PROVIDER_DATA)Marshal.PtrToStructure(
                                                ptr,
                                                typeof(CRYPT_PROVIDER_DATA));

                                            // A signature can carry several signers; each signer
                                            // whose chain yields a certificate adds one
                                            // SigningInfo.
                                            for (int sgnrCount = 0; sgnrCount < structProvData.csSigners; sgnrCount++)
                                            {
                                                // Fetches signer number sgnrCount itself rather than
                                                // a counter signer, hence false and index 0.
                                                var sgnrPtr = WinTrust.WTHelperGetProvSignerFromChain(
                                                    ptr,
                                                    sgnrCount,
                                                    false,
                                                    0);
                                                var csgr = (CRYPT_PROVIDER_SGNR)Marshal.PtrToStructure(
                                                    sgnrPtr,
                                                    typeof(CRYPT_PROVIDER_SGNR));
                                                var signerInfo = (CMSG_SIGNER_INFO)Marshal.PtrToStructure(
                                                    csgr.psSigner,
                                                    typeof(CMSG_SIGNER_INFO));

                                                string hashAlgoOID = null;
                                                // The hash OID is read as an ANSI string and mapped
                                                // to its friendly name; a missing OID leaves the
                                                // algorithm name null.
                                                if (signerInfo.HashAlgorithm.pszObjId != IntPtr.Zero)
                                                {
                                                    hashAlgoOID = Marshal.PtrToStringAnsi(signerInfo.HashAlgorithm.pszObjId);
                                                }

                                                string hashAlgorithm = null;
                                                if (hashAlgoOID != null)
                                                {
                                                    hashAlgorithm = new Oid(hashAlgoOID).FriendlyName;
                                                }

                                                DateTime verifyTrustAsOf;
                                                // The verify-as-of time is used only when both its
                                                // high and its low halves differ from the provider's
                                                // system time; otherwise the timestamp stays
                                                // default(DateTime).
                                                if (csgr.sftVerifyAsOf.dwHighDateTime != structProvData.sftSystemTime.dwHighDateTime &&
                                                    csgr.sftVerifyAsOf.dwLowDateTime != structProvData.sftSystemTime.dwLowDateTime)
                                                {
                                                    // Joins the two 32-bit FILETIME halves into one
                                                    // 64-bit value; casting the low half to uint keeps a
                                                    // value with its top bit set from being
                                                    // sign-extended over the high half.
                                                    verifyTrustAsOf = DateTime.FromFileTime(
                                                        (((long)csgr.sftVerifyAsOf.dwHighDateTime) << 32) |
                                                        ((uint)csgr.sftVerifyAsOf.dwLowDateTime));
                                                }
                                                else
                                                {
                                                    verifyTrustAsOf = default(DateTime);
                                                }

                                                // Index 0 is the first certificate in the signer's
                                                // chain, and its certificate is the one reported.
                                                var ptrChainCert = WinTrust.WTHelperGetProvCertFromChain(sgnrPtr, 0);
                                                var chainCert = (CRYPT_PROVIDER_CERT)Marshal.PtrToStructure(ptrChainCert, typeof(CRYPT_PROVIDER_CERT));

                                                // A chain entry with a zero structure size is
                                                // skipped and adds nothing.
                                                if (chainCert.cbStruct > 0)
                                                {
                                                    var certContext = new X509Certificate2(chainCert.pCert);
                                                    result.Add(new SigningInfo(certContext, verifyTrustAsOf, hashAlgorithm));
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        verifyTrustData.dwStateAction = WTD_STATEACTION_CLOSE;
                                        pVerifyTrustData.Update(ref verifyTrustData);

                                        WinTrust.WinVerifyTrust(
                                            INVALID_HANDLE_VALUE,
                                            actionGuid,
                                            pVerifyTrustData);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Holds one entry per signer with a certificate across all signatures, and may be
            // empty when no signer yields one.
            return result;
        }
    }
}
