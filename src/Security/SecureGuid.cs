using System;
using System.Security.Cryptography;

namespace Ralvivia.PEXIP.Api.Security
{
    public static class SecureGuid
    {
        /// <summary>
        /// A random version 4 (RFC 4122) GUID whose bits come from a cryptographic random number generator.
        /// </summary>
        public static Guid CreateCryptographicallySecureRandomRFC4122Guid()
        {
            byte[] bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            // Byte 7 is the high byte of the third group in Guid's byte order: version 4.
            bytes[7] = (byte)((bytes[7] & 0x0F) | 0x40);
            // Byte 8 starts the fourth group: the RFC 4122 variant.
            bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
            return new Guid(bytes);
        }
    }
}
