using System;
using System.Runtime.InteropServices;

namespace CryptoPPDotNet
{
    public class RSAES_PKCS15 : IDisposable
    {
        /// <summary>
        /// Owned native object; it is null once freed, which turns every later release call into a
        /// no-op.
        /// </summary>
        private unsafe CryptoPP_RSAES_PKCS15* m_pRSA;

        private unsafe void DestroyRsa()
        {
            CryptoPP_RSAES_PKCS15* rsaP = this.m_pRSA;
            if (rsaP != null)
            {
                Module1.bnz(rsaP);
                Module1.delete(rsaP);
            }
            // Clearing the pointer stops a repeated Dispose from freeing the same object twice.
            this.m_pRSA = null;
        }

        private unsafe void FinalizeRsa()
        {
            CryptoPP_RSAES_PKCS15* rsaP = this.m_pRSA;
            if (rsaP != null)
            {
                Module1.bnz(rsaP);
                Module1.delete(rsaP);
            }
            this.m_pRSA = null;
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (!disposing)
            {
                this.FinalizeRsa();
            }
            else
            {
                CryptoPP_RSAES_PKCS15* rsaP = this.m_pRSA;
                if (rsaP != null)
                {
                    Module1.bnz(rsaP);
                    Module1.delete(rsaP);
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
