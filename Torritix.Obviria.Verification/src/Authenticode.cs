/*
 * Verifies a file's Authenticode signatures through WinVerifyTrust and collects the signing
 * certificate, timestamp and digest algorithm of each signer. The constructor only checks the
 * path; GetSigningInfo does the work. It first makes one stateless call that reports how many
 * secondary signatures exist. It then verifies each signature index in turn with a stateful call
 * that must always be closed afterwards. Native structures live in HGlobal buffers: managed copies
 * are pushed with Update before each call and read back with AsStructure after it, so the two must
 * be kept in step by hand.
 */
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;
using static Torritix.Obviria.Interop.Global;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Obviria.Verification
{
    internal sealed class Authenticode
    {
        /// <summary>
        /// Value for fdwRevocationChecks that asks WinVerifyTrust to check revocation over the
        /// whole certificate chain.
        /// </summary>
        private const int WTD_REVOKE_WHOLECHAIN = 1;

        /// <summary>
        /// Checked to exist at construction only; the file can still vanish before GetSigningInfo
        /// runs.
        /// </summary>
        private readonly string _PathName;

        public Authenticode(string strPathName)
        {
            if(strPathName == null)
            {
                throw new ArgumentNullException(nameof(strPathName));
            }

            if (File.Exists(strPathName) == false)
            {
                throw new ArgumentException($"File '{strPathName}' does not exists");
            }

            _PathName = strPathName;
        }

        /// <summary>
        /// Returns one SigningInfo per signer whose first chain certificate has a non-zero
        /// cbStruct, across the primary and any secondary signatures. An unsigned or untrusted file
        /// makes the first WinVerifyTrust call fail, so this throws ExternalException rather than
        /// returning an empty list.
        /// </summary>
        public List<SigningInfo> GetSigningInfo()
        {
            List<SigningInfo> info = new List<SigningInfo>();

            // The path string and file-info structure must outlive every WinVerifyTrust call
            // below, because the trust data points into them by address.
            using (HGlobalString pFilePath = new HGlobalString(_PathName))
            using (HGlobalStructure<WINTRUST_FILE_INFO> pFileInfo = new HGlobalStructure<WINTRUST_FILE_INFO>(value => value.cbStruct, new WINTRUST_FILE_INFO
            {
                pcwszFilePath = pFilePath,
                hFile = IntPtr.Zero,
                pgKnownSubject = IntPtr.Zero,
            }))
            {
                // Index 0 with the flag that makes the first call only report the number of
                // secondary signatures in cSecondarySigs.
                WINTRUST_SIGNATURE_SETTINGS settings = new WINTRUST_SIGNATURE_SETTINGS
                {
                    dwIndex = 0,
                    dwFlags = WINTRUST_SIGNATURE_SETTINGS.WSS_GET_SECONDARY_SIG_COUNT,
                    cSecondarySigs = 0,
                    dwVerifiedSigIndex = 0,
                    pCryptoPolicy = IntPtr.Zero,
                };

                UnmanagedBuffer pSignatureSettings;
                if (Environment.OSVersion.Version > new Version(6, 2, 0, 0))
                {
                    pSignatureSettings = new HGlobalStructure<WINTRUST_SIGNATURE_SETTINGS>(value => value.cbStruct, ref settings);
                }
                else
                {
                     pSignatureSettings = new HGlobalBuffer(0);
                }
                
                using (pSignatureSettings)
                {
                    // The first pass uses WTD_STATEACTION_IGNORE, so no state handle needs
                    // closing. WTD_CACHE_ONLY_URL_RETRIEVAL limits revocation data to the URL
                    // cache.
                    WINTRUST_DATA trustData = new WINTRUST_DATA
                    {
                        pPolicyCallbackData = IntPtr.Zero,
                        pSIPClientData = IntPtr.Zero,
                        dwUIChoice = WinTrustDefinitions.WTD_UI_NONE,
                        fdwRevocationChecks = WTD_REVOKE_WHOLECHAIN,
                        dwUnionChoice = WinTrustDefinitions.WTD_CHOICE_FILE,
                        pFile = pFileInfo,
                        dwStateAction = WinTrustDefinitions.WTD_STATEACTION_IGNORE,
                        hWVTStateData = IntPtr.Zero,
                        pwszURLReference = IntPtr.Zero,
                        dwProvFlags = WinTrustDefinitions.WTD_CACHE_ONLY_URL_RETRIEVAL,
                        dwUIContext = 0,
                        pSignatureSettings = pSignatureSettings,
                    };

                    // The action GUID is passed as a pointer to its 16 bytes in native memory.
                    using (HGlobalStructure<WINTRUST_DATA> pTrustData = new HGlobalStructure<WINTRUST_DATA>(value => value.cbStruct, ref trustData))
                    using (HGlobalBuffer pActionId = new HGlobalBuffer(new Guid(WinTrust.WINTRUST_ACTION_GENERIC_VERIFY_V2).ToByteArray()))
                    {
                        // Any non-success code aborts the whole method here, with the code carried
                        // in ExternalException.ErrorCode.
                        int result = WinTrust.WinVerifyTrust(Global.INVALID_HANDLE_VALUE, pActionId, pTrustData);
                        if (result != WinErrors.ERROR_SUCCESS)
                        {
                            throw new ExternalException(
                                "WinVerifyTrust failed",
                                result);
                        }

                        // Reads back the secondary-signature count that WinVerifyTrust wrote into
                        // native memory.
                        if (pSignatureSettings != IntPtr.Zero)
                        {
                            settings = ((HGlobalStructure<WINTRUST_SIGNATURE_SETTINGS>) pSignatureSettings).AsStructure();
                        }

                        // The bound is the secondary count plus one for the primary: with
                        // cSecondarySigs = 2, indexes 0, 1 and 2 are verified.
                        for (int i = 0, unsigned = settings.cSecondarySigs + 1; i < unsigned; i++)
                        {
                            if (pSignatureSettings != IntPtr.Zero)
                            {
                                settings.dwIndex = i;
                                // WSS_VERIFY_SPECIFIC makes this pass verify only the signature at
                                // dwIndex.
                                settings.dwFlags = WINTRUST_SIGNATURE_SETTINGS.WSS_VERIFY_SPECIFIC;
                                ((HGlobalStructure<WINTRUST_SIGNATURE_SETTINGS>) pSignatureSettings).Update(ref settings);
                            }

                            // VERIFY keeps provider state open so that signer data can be read.
                            // hWVTStateData is zeroed so each pass gets a fresh handle, and every
                            // such pass is paired with the CLOSE in the finally block.
                            trustData.dwStateAction = WinTrustDefinitions.WTD_STATEACTION_VERIFY;
                            trustData.hWVTStateData = IntPtr.Zero;
                            pTrustData.Update(ref trustData);

                            result = WinTrust.WinVerifyTrust(Global.INVALID_HANDLE_VALUE, pActionId, pTrustData);

                            try
                            {
                                // A failure on any index throws out of the method once the finally
                                // block has closed that index's state; signers already collected
                                // are lost with the local list.
                                if (result != WinErrors.ERROR_SUCCESS)
                                {
                                    throw new ExternalException(
                                        $"WinVerifyTrust for signature index {i}",
                                        result);
                                }

                                // Reloads trustData to pick up the state handle that
                                // WinVerifyTrust stored in hWVTStateData.
                                trustData = pTrustData.AsStructure();

                                IntPtr hProv = WinTrust.WTHelperProvDataFromStateData(trustData.hWVTStateData);

                                // providerData and the signer and certificate structures below are
                                // copies whose inner pointers refer to memory owned by this state,
                                // which is valid only until the CLOSE call.
                                CRYPT_PROVIDER_DATA providerData = (CRYPT_PROVIDER_DATA)Marshal.PtrToStructure(hProv, typeof(CRYPT_PROVIDER_DATA));

                                for (int j = 0; j < providerData.csSigners; j++)
                                {
                                    // j selects the signer; false and 0 ask for the signer itself
                                    // rather than a counter-signer.
                                    IntPtr hSigner = WinTrust.WTHelperGetProvSignerFromChain(hProv, j, false, 0);

                                    CRYPT_PROVIDER_SGNR signer = (CRYPT_PROVIDER_SGNR)Marshal.PtrToStructure(hSigner, typeof(CRYPT_PROVIDER_SGNR));

                                    CMSG_SIGNER_INFO signerInfo = (CMSG_SIGNER_INFO)Marshal.PtrToStructure(signer.psSigner, typeof(CMSG_SIGNER_INFO));

                                    string hashAlgorithm = null;
                                    // The digest OID is mapped to its friendly name; hashAlgorithm
                                    // stays null when the OID pointer is zero or the name is
                                    // unknown.
                                    if (signerInfo.HashAlgorithm.pszObjId != IntPtr.Zero)
                                    {
                                        string pszObjId = Marshal.PtrToStringAnsi(signerInfo.HashAlgorithm.pszObjId);
                                        if (pszObjId != null)
                                        {
                                            hashAlgorithm = new System.Security.Cryptography.Oid(pszObjId).FriendlyName;
                                        }
                                    }

                                    DateTime ftTimeStamp;
                                    // The verify-as-of time becomes the timestamp only when both
                                    // of its halves differ from the provider's system time;
                                    // otherwise default(DateTime) is stored.
                                    if (signer.sftVerifyAsOf.dwHighDateTime != providerData.sftSystemTime.dwHighDateTime &&
                                        signer.sftVerifyAsOf.dwLowDateTime != providerData.sftSystemTime.dwLowDateTime)
                                    {
                                        // Joins the halves into one FILETIME value; the low half
                                        // is cast to uint so a set top bit is not sign-extended
                                        // over the high half.
                                        ftTimeStamp = DateTime.FromFileTime(((long)signer.sftVerifyAsOf.dwHighDateTime << 32) | (uint)signer.sftVerifyAsOf.dwLowDateTime);
                                    }
                                    else
                                    {
                                        ftTimeStamp = default(DateTime);
                                    }

                                    // Index 0 is the signer's own certificate in its chain;
                                    // entries with cbStruct 0 are skipped and add nothing to the
                                    // result.
                                    CRYPT_PROVIDER_CERT certInfo = (CRYPT_PROVIDER_CERT)Marshal.PtrToStructure(WinTrust.WTHelperGetProvCertFromChain(hSigner, 0), typeof(CRYPT_PROVIDER_CERT));
                                    if (certInfo.cbStruct > 0)
                                    {
                                        // Building X509Certificate2 from the CERT_CONTEXT pointer
                                        // duplicates the context, so the certificate stays usable
                                        // after the CLOSE call.
                                        X509Certificate2 signingCertificate = new X509Certificate2(certInfo.pCert);
                                        
                                        info.Add(new SigningInfo(signingCertificate, ftTimeStamp, hashAlgorithm));
                                    }
                                }
                            }
                            finally
                            {
                                // Closes the state opened by this index's VERIFY pass even when
                                // reading signers threw; the result of this call is ignored.
                                trustData.dwStateAction = WinTrustDefinitions.WTD_STATEACTION_CLOSE;
                                pTrustData.Update(ref trustData);

                                WinTrust.WinVerifyTrust(Global.INVALID_HANDLE_VALUE, pActionId, pTrustData);
                            }
                        }
                    }
                }

            }

            return info;
        }
    }
}
