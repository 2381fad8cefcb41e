/*
 * Checks that EncryptionHelper.Encrypt changes the text and that Decrypt turns it back into the
 * same text, non-ASCII characters included.
 */
using Nortetec.Helper;
using Xunit;

namespace Nortetec.Tests
{
    public class EncryptionHelperTests
    {
        [Fact]
        public void StoredCredentialsDecryptToWhatWasEncrypted()
        {
            var plain = "user@example.org: pässwörd longer than one AES block";

            var cipher = EncryptionHelper.Encrypt(plain);

            Assert.NotEqual(plain, cipher);
            Assert.Equal(plain, EncryptionHelper.Decrypt(cipher));
        }
    }
}
