/*
 * Digest algorithms a caller can request for hash verification; MD5 and SHA1 raise obsolete
 * warnings but remain accepted.
 */
using System;

namespace Torritix.Obviria.Verification
{
    public enum HashType
    {
        [Obsolete("MD5 is not recommended for security purposes. Use one of the SHA-2 hash functions instead.", false)]
        MD5 = 0,

        [Obsolete("SHA1 is not recommended for security purposes. Use one of the SHA-2 hash functions instead.", false)]
        SHA1 = 1,

        SHA256 = 2,

        SHA384 = 3,

        SHA512 = 4,
    }
}
