namespace Torritix.Obviria.Update
{
    /// <summary>The hash algorithms an update package's hash may be taken with.</summary>
    public enum HashAlgorithm
    {
        Md4,
        Md5,
        Sha1,
        Sha256,
        Sha512
    }
}
