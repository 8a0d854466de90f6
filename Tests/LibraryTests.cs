/*
 * These tests check that the RSAES_PKCS15 wrapper can encrypt and decrypt with its own key pair,
 * and that it works with .NET's RSACryptoServiceProvider in both directions by swapping public
 * keys. They also check that bad ciphertext raises CryptographicException and that a second
 * Dispose does not throw. All tests share one 300-byte plaintext.
 */
using System.Security.Cryptography;
using CryptoPPDotNet;
using Tester;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        // Three blocks of at most 117 bytes.
        private static readonly byte[] Plaintext = new byte[300];

        static LibraryTests()
        {
            // The fixed seed makes the plaintext the same on every run, so any failure can be
            // repeated.
            new System.Random(1).NextBytes(Plaintext);
        }

        [Fact]
        public void EncryptsAndDecryptsWithItsOwnKeyAndWithDotNet()
        {
            using (RSAES_PKCS15 oRSA = new RSAES_PKCS15())
            {
                byte[] pbCiphertext = oRSA.EncryptPrivateKey(Plaintext);
                // 300 bytes split into 117 + 117 + 66, and each block encrypts to 128 bytes, so
                // the result is 384 bytes.
                Assert.Equal(3 * 128, pbCiphertext.Length);
                Assert.Equal(Plaintext, oRSA.DecryptPrivateKey(pbCiphertext));

                byte[] Modulus = null;
                byte[] Exponent = null;
                oRSA.GetPublicKey(ref Modulus, ref Exponent);
                RSACryptoServiceProvider oToCryptoPP = new RSACryptoServiceProvider();
                oToCryptoPP.ImportParameters(new RSAParameters { Modulus = Modulus, Exponent = Exponent });
                // .NET encrypts with the wrapper's exported public key, and only the wrapper's
                // private key can undo that.
                Assert.Equal(Plaintext, oRSA.DecryptPrivateKey(new Program().BlockEncrypt(oToCryptoPP, Plaintext)));

                RSACryptoServiceProvider oMsRSA = new RSACryptoServiceProvider();
                RSAParameters KeyParams = oMsRSA.ExportParameters(false);
                // Loading the .NET public key means EncryptPublicKey output can be decrypted only
                // by oMsRSA's private key.
                oRSA.SetPublicKey(KeyParams.Modulus, KeyParams.Exponent);
                Assert.Equal(Plaintext, new Program().BlockDecrypt(oMsRSA, oRSA.EncryptPublicKey(Plaintext)));
            }
        }

        [Fact]
        public void CiphertextThatDoesNotDecryptThrows()
        {
            using (RSAES_PKCS15 oRSA = new RSAES_PKCS15())
            using (RSAES_PKCS15 oOther = new RSAES_PKCS15())
            {
                byte[] pbCiphertext = oOther.EncryptPrivateKey(Plaintext);

                // Ciphertext made under another key pair fails the padding check when decrypted.
                Assert.Throws<CryptographicException>(() => oRSA.DecryptPrivateKey(pbCiphertext));
                // A last block shorter than the modulus.
                Assert.Throws<CryptographicException>(() => oOther.DecryptPrivateKey(new byte[129]));
            }
        }

        [Fact]
        public void DisposeTwiceReleasesOnce()
        {
            RSAES_PKCS15 oRSA = new RSAES_PKCS15();
            oRSA.Dispose();
            // The test passes only if the second call returns without throwing.
            oRSA.Dispose();
        }
    }
}
