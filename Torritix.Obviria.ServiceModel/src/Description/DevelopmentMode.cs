/*
 * Holds whether signatures should be checked, and can build that setting from a Base64 string
 * decrypted with a certificate found by thumbprint. When the string is null or empty, the
 * certificate is not found, or decoding or decryption throws, Create falls back to a mode that
 * checks signatures.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Security;

using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.ServiceModel.Description
{
    [Serializable]
    [DataContract(Name = "DevelopmentMode")]
    public class DevelopmentMode
    {
        [DataMember(Name = "ShouldCheckSignature")]
        public Boolean ShouldCheckSignature { get; protected set; }

        public DevelopmentMode(Boolean shouldCheckSignature)
        {
            ShouldCheckSignature = shouldCheckSignature;
        }
        public DevelopmentMode(DevelopmentMode other)
        {
            ShouldCheckSignature = other.ShouldCheckSignature;
        }

        public static DevelopmentMode Create(String developmentMode)
        {
            // Every exception inside the try is swallowed, so bad input gives the same result as
            // no input: ShouldCheckSignature is true.
            if (false == String.IsNullOrEmpty(developmentMode))
            {
                try
                {
                    var objCertificate = new CertificateStorage().FindByThumbprint("e75a1c9d50725d6f17dab2f8673ef8df169025ef");

                    if (null != objCertificate)
                    {
                        Byte[] aryBinding = Convert.FromBase64String(developmentMode);

                        return new SecuredConfiguration(objCertificate).Decrypt<DevelopmentMode>(aryBinding);
                    }
                }
                catch { }
            }

            return new DevelopmentMode(true);
        }
    }
}
