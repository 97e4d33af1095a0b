using System;
using System.Security.Cryptography;
using SyriVex;
using Xunit;

namespace Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void StoredPasswordDecryptsOnlyWithItsKey()
        {
            AECalendar part = new AECalendar();
            string stored = part.Encrypt("P@ssw0rd", "ENCRYPTION_PASSPHRASE_PLACEHOLDER");

            // An eight-character password is stored as 24 characters.
            Assert.Equal(24, stored.Length);
            Assert.Equal("P@ssw0rd", part.Decrypt(stored, "ENCRYPTION_PASSPHRASE_PLACEHOLDER"));
            // A wrong key throws instead of returning other text.
            Assert.Throws<CryptographicException>(() => part.Decrypt(stored, "another key"));
            Assert.Throws<FormatException>(() => part.Decrypt("***", "ENCRYPTION_PASSPHRASE_PLACEHOLDER"));
        }
    }
}
