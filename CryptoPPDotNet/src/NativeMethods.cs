using System.Runtime.InteropServices;

namespace CryptoPPDotNet
{
    /// <summary>
    /// The native class of CryptoPP_RSAES_PKCS15.cpp, only ever handled through a pointer.
    /// </summary>
    internal struct CryptoPP_RSAES_PKCS15
    {
    }

    /// <summary>
    /// The native calls on CryptoPP_RSAES_PKCS15, built beside this assembly as
    /// libCryptoPP_RSAES_PKCS15.so. The calls that return an int give -1 when they fail.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        private const string Native = "CryptoPP_RSAES_PKCS15";

        [DllImport(Native)]
        public static extern CryptoPP_RSAES_PKCS15* create();

        /// <summary>Runs the native object's destructor.</summary>
        [DllImport(Native)]
        public static extern void destruct(CryptoPP_RSAES_PKCS15* p);

        /// <summary>Frees the native object's memory.</summary>
        [DllImport(Native, EntryPoint = "deallocate")]
        public static extern void delete(CryptoPP_RSAES_PKCS15* p);

        [DllImport(Native)]
        public static extern int GetPublicKey(CryptoPP_RSAES_PKCS15* p, [MarshalAs(UnmanagedType.U1)] bool exponent, byte* pbOutput);

        [DllImport(Native)]
        public static extern int SetPublicKey(CryptoPP_RSAES_PKCS15* p, byte* pbModulus, int nModulusLen, byte* pbExponent, int nExponentLen);

        [DllImport(Native)]
        public static extern int Encrypt(CryptoPP_RSAES_PKCS15* p, [MarshalAs(UnmanagedType.U1)] bool publicKey, byte* pbInput, int nLen, byte* pbOutput);

        [DllImport(Native)]
        public static extern int Decrypt(CryptoPP_RSAES_PKCS15* p, byte* pbInput, int nLen, byte* pbOutput);
    }
}
