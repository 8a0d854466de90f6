using System;
using System.Security.Cryptography;

namespace CryptoPPDotNet
{
    public class RSAES_PKCS15 : IDisposable
    {
        /// <summary>
        /// Owned native object; it is null once freed, which turns every later release call into a
        /// no-op.
        /// </summary>
        private unsafe CryptoPP_RSAES_PKCS15* m_pRSA;

        /// <summary>
        /// Creates the native object, which generates a fresh 1024-bit key pair.
        /// </summary>
        public unsafe RSAES_PKCS15()
        {
            this.m_pRSA = NativeMethods.create();
            if (this.m_pRSA == null)
                throw new CryptographicException("Crypto++ could not create an RSA key pair.");
        }

        ~RSAES_PKCS15()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Encrypts a buffer of any length to the own key pair, in blocks of (modulus length - 11)
        /// bytes, each giving one modulus-long block.
        /// </summary>
        public unsafe byte[] EncryptPrivateKey(byte[] pbPlaintext)
        {
            return Run(pbOutput => { fixed (byte* pbInput = pbPlaintext) return NativeMethods.Encrypt(this.m_pRSA, false, pbInput, pbPlaintext.Length, pbOutput); });
        }

        /// <summary>
        /// Decrypts modulus-long blocks with the own private key.
        /// </summary>
        public unsafe byte[] DecryptPrivateKey(byte[] pbCiphertext)
        {
            return Run(pbOutput => { fixed (byte* pbInput = pbCiphertext) return NativeMethods.Decrypt(this.m_pRSA, pbInput, pbCiphertext.Length, pbOutput); });
        }

        /// <summary>
        /// Encrypts, as EncryptPrivateKey does, to the public key given by SetPublicKey.
        /// </summary>
        public unsafe byte[] EncryptPublicKey(byte[] pbPlaintext)
        {
            return Run(pbOutput => { fixed (byte* pbInput = pbPlaintext) return NativeMethods.Encrypt(this.m_pRSA, true, pbInput, pbPlaintext.Length, pbOutput); });
        }

        /// <summary>
        /// Hands out the own public key as big-endian unsigned bytes, as in RSAParameters.
        /// </summary>
        public unsafe void GetPublicKey(ref byte[] Modulus, ref byte[] Exponent)
        {
            Modulus = Run(pbOutput => NativeMethods.GetPublicKey(this.m_pRSA, false, pbOutput));
            Exponent = Run(pbOutput => NativeMethods.GetPublicKey(this.m_pRSA, true, pbOutput));
        }

        /// <summary>
        /// Takes another party's public key, big-endian unsigned bytes as in RSAParameters.
        /// </summary>
        public unsafe void SetPublicKey(byte[] Modulus, byte[] Exponent)
        {
            fixed (byte* pbModulus = Modulus, pbExponent = Exponent)
                Checked(NativeMethods.SetPublicKey(this.m_pRSA, pbModulus, Modulus.Length, pbExponent, Exponent.Length));
        }

        private unsafe delegate int NativeCall(byte* pbOutput);

        /// <summary>
        /// Calls first without a buffer for the longest output, then into a buffer of that length,
        /// which is cut to the length written.
        /// </summary>
        private static unsafe byte[] Run(NativeCall call)
        {
            byte[] pbOutput = new byte[Checked(call(null))];
            int nSize;
            fixed (byte* p = pbOutput)
                nSize = Checked(call(p));
            Array.Resize(ref pbOutput, nSize);
            return pbOutput;
        }

        private static int Checked(int nResult)
        {
            if (nResult < 0)
                throw new CryptographicException("Crypto++ could not complete the RSA operation.");
            return nResult;
        }

        private unsafe void DestroyRsa()
        {
            if (this.m_pRSA != null)
            {
                NativeMethods.destruct(this.m_pRSA);
                NativeMethods.delete(this.m_pRSA);
            }
            // Clearing the pointer stops a repeated Dispose from freeing the same object twice.
            this.m_pRSA = null;
        }

        private unsafe void FinalizeRsa()
        {
            if (this.m_pRSA != null)
            {
                NativeMethods.destruct(this.m_pRSA);
                NativeMethods.delete(this.m_pRSA);
            }
            this.m_pRSA = null;
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (!disposing)
            {
                this.FinalizeRsa();
            }
            else
            {
                if (this.m_pRSA != null)
                {
                    NativeMethods.destruct(this.m_pRSA);
                    NativeMethods.delete(this.m_pRSA);
                }
                this.m_pRSA = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The native object is already released, so finalization must not run the release
            // again.
            GC.SuppressFinalize(this);
        }
    }
}
