using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
  #region Class System_Xml_XmlDocument
  ///<summary>
  ///Class extends System.Xml.XmlDocument with extension methods
  ///</summary>
  public static class System_Xml_XmlDocument
  {
    #region Method Decrypt
    ///<summary>
    ///Decrypts the document
    ///</summary>
    ///<param name="document">System.Xml.XmlDocument object to decrypt</param>
    ///<param name="encryptKey">Encryption key from cryptography service provider</param>
    ///<param name="encryptIV">Encryption initialization vector from cryptography service provider</param>
    ///<param name="signKey">Signing key of the certificate used for digital signature</param>
    ///<returns>Returns true if the document is successfully decrypted, otherwise false</returns>
    public static bool Decrypt(this XmlDocument document, byte[] encryptKey, byte[] encryptIV, byte[] signKey)
    {
      // Exactly one Signature element must exist; none or several make the method return false
      // before any key is loaded.
      XmlNodeList pSignatureNodeList = document.GetElementsByTagName("Signature");
      if (pSignatureNodeList.Count == 1)
      {
        var pRSA = new RSACryptoServiceProvider();
        pRSA.ImportCspBlob(signKey);

        // The signature is checked over the document as it stands, so decryption has to come after
        // this check, never before it.
        var pSignedXml = new SignedXml(document);
        pSignedXml.LoadXml((XmlElement)pSignatureNodeList[0]);
        // signKey is a CSP blob holding the RSA public key, and a failed check returns false
        // without touching the document.
        if (pSignedXml.CheckSignature(pRSA))
        {
          var pEncryptXml = new EncryptedXml(document);
          // Exactly one EncryptedData element is accepted; any other count returns false even
          // though the signature was valid.
          XmlNodeList encryptedNodeList = document.GetElementsByTagName("EncryptedData");
          if (encryptedNodeList.Count == 1)
          {
            var encryptedElement = (XmlElement)encryptedNodeList[0];

            var encryptedData = new EncryptedData();
            encryptedData.LoadXml(encryptedElement);

            using (var aes = Aes.Create())
            {
              aes.Key = encryptKey;
              aes.IV = encryptIV;
              // CFB mode is set on top of the given key and IV, so the encrypting side has to use
              // the same key, IV and mode.
              aes.Mode = CipherMode.CFB;

              byte[] dataBytes = pEncryptXml.DecryptData(encryptedData, aes);
              // ReplaceData swaps the EncryptedData element for the decrypted XML in place, so the
              // caller's document is changed.
              pEncryptXml.ReplaceData(encryptedElement, dataBytes);
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return false;
      }

      return true;
    }
    #endregion
  }
  #endregion
}
