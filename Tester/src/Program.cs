using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Windows.Forms;

using CryptoPPDotNet;


namespace Tester
{
	/// <summary>
	/// This test project will allow the easy testing of "CryptoPP.NET" encryption functions. There are four test routines 
	/// that demonstrate how to correctly use RSAES_PKCS15 (in C#) and RSACryptoServiceProvider (in C#) for the purposes
	/// of encrypting and decrypting data. The first two test routines test each class's encryption and decryption against itself,
	/// while the latter two test routines test RSAES_PKCS15 encryption AND decryption against RSACryptoServiceProvider, to demonstrate
	/// how RSAES_PKCS15 can act as a drop-in replacement for RSACryptoServiceProvider (with a slightly different interface).
	/// </summary>
    class Program
    {
        #region Entrypoint
        [STAThread]
        static void Main(string[] args)
        {
            Program p = new Program();
            if (args.Length == 1 && args[0] == "createkeys")
                p.CreateKeysToClipboard();
            else
                p.RunTests();
        }
        #endregion
        private string m_strRSAParamXML=
            "<RSAKeyValue><Modulus>n5xrNlHCeHzMrqnY046LneGYTsw9/7B1QvRlhIQJjNChxnLBHsUBqmCUz9QTTsnW0QnWvcKjAy1NoIPbPY+k+n3kMk58Rc/c2eMJKjTQf5qsQ6EIU5tFTqsGKvMpqfZTgm9ybxxlAk38r5EsOkZ/9hAe9QxuKOnhhimKc6F8sgU=</Modulus><Exponent>AQAB</Exponent><P>rSWQZ/C+MRsWT/t/RZxSfphvLxIh/nmkZoUmPr2m+g2krqSpaMnZB4EuUlpwRF+k9/QMDAhu1It+/Fgppj9qMQ==</P>"
            +"<Q>6/y7SmSyPzlmuK+ajtq2qYiQEWKgDuCmORMGGvyUcvsAxQVQUX3YpYJ4nBXhyr2KD+1ohtUwlz5blYq/wN28FQ==</Q><DP>Nosfy25uK3/x7m42cJJG9nREihp3NPfSzyzgmGEcCadkmlNqvoTfZlrOYcj1lsRebnGlneDGMRRkg0+uhx1w8Q==</DP><DQ>Su7jYcn7t4u4jGhmQXo9ijOs23hfrpmy7miWBbeyQ5hkNCttx5KYWmXFenqQSdpJnqkaCcZkOYI5fpCiNtGxyQ==</DQ><InverseQ>mBRc+4jmQGRsjm69JYnbBUOjAzGhi65djai0HpLKLa4TixuAO5zKIAq3y9pdtcYFR5eWpwF8DhMva90KNROqEQ==</InverseQ>"
            +"<D>XNf2HXDNuJyPy4INGHKwkDQsDpoL7nHMpBfZ/Y14qKqrj+4snCNo5pyrs4DfglMyXAJnIZbYj/6ISzioDVVDV2xpxiVLCY86mRiE4u3I3HegvzOWY3K0JHQplZHXGetO2uCzKGTcPIyGkBlpSJj/IluOuu77vp7UUgIzeNqfvYE=</D></RSAKeyValue>";

        private string m_strModulusBase64="0Stako1hR26FFRkgxKhCSe6cVnHJBWmUfW+Et6GSIUshpi8mx0l73eJPC+MserBnIEI"
             +"sBhJ3y0+clyifSpAJVcpdF8oW56ESI8clP/J1PnwqAtRR/Vn0HZ2JlhFOK4bRf0i2rhw29M1jWoO98NBOxjQOew5SeJhDW6sQiK06v4c=";
        private string m_strExponentBase64="AQAB";

        /// <summary>
        /// The trailing '\0' is part of the secret. It goes through Unicode encoding as two zero
        /// bytes, shows up at the end of every dump, and is printed back after decryption.
        /// </summary>
        private string m_strSecret="There are two types of encryption: one that will prevent your sister from reading your diary" 
                                   +" and one that will prevent your government. Bruce Schneier" + '\0';

        private void RunTests()
        {
            // Each test sets up its own key, so they do not depend on each other and the order
            // here only sets the order of the output.
            Test_EncryptDotNetDecryptDotNet();
            Test_EncryptCryptoPPDecryptCryptoPP();
            Test_EncryptDotNetDecryptCryptoPP();
            Test_EncryptCryptoPPDecryptDotNet();
        }

        #region Main Unit Tests
        /// <summary>
        ///  This unit test will demonstrate that
        ///  RSACryptoServiceProvider can correctly decrypt its own
        ///  encrypted data.
        /// </summary>
        private void Test_EncryptDotNetDecryptDotNet()
        {
            System.Console.WriteLine("---------------------------------");
            System.Console.WriteLine(" Test_EncryptDotNetDecryptDotNet");
            System.Console.WriteLine("---------------------------------");
            System.Console.WriteLine();

            // Create a .NET RSACryptoServiceProvider to give us our key material
            RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();

            // The key XML must carry the private elements (P, Q, D and the rest). Without them,
            // BlockDecrypt's Decrypt call cannot run on this provider.
            RSA.FromXmlString(m_strRSAParamXML);

            // The Microsoft crypto primitives work with ASCII or UNICODE
            // buffers, so convert our string accordingly
            byte[] pbPlaintext=Encoding.Unicode.GetBytes(m_strSecret.ToCharArray());

            System.Console.WriteLine("Unencrypted secret:");
            System.Console.WriteLine(m_strSecret);

            System.Console.WriteLine(ToBinaryString(pbPlaintext));
            System.Console.WriteLine();

            byte[] pbCiphertext=BlockEncrypt(RSA, pbPlaintext);

            System.Console.WriteLine("Encrypted secret:");

            System.Console.WriteLine(ToBinaryString(pbCiphertext));
            System.Console.WriteLine();

            byte[] pbPlaintext2=BlockDecrypt(RSA, pbCiphertext);

            System.Console.WriteLine("Decrypted secret:");
            System.Console.WriteLine(Encoding.Unicode.GetString(pbPlaintext2));
            System.Console.WriteLine(ToBinaryString(pbPlaintext2));
            System.Console.WriteLine();        
        }

        /// <summary>
        ///  This unit test will demonstrate that
        ///  RSAES_PKCS15 can correctly encrypt and decrypt its own
        ///  encrypted data.
        /// </summary>
        private void Test_EncryptCryptoPPDecryptCryptoPP()
        {
            System.Console.WriteLine("-------------------------------------");
            System.Console.WriteLine(" Test_EncryptCryptoPPDecryptCryptoPP");
            System.Console.WriteLine("-------------------------------------");
            System.Console.WriteLine();

            // Create a RSAES_PKCS15 class, which will generate new key material on construction
            RSAES_PKCS15 RSA=new RSAES_PKCS15();

            // The Microsoft crypto primitives work with ASCII or UNICODE
            // buffers, so convert our string accordingly
            byte[] pbPlaintext=Encoding.Unicode.GetBytes(m_strSecret.ToCharArray());

            System.Console.WriteLine("Unencrypted secret:");
            System.Console.WriteLine("\""+m_strSecret+"\"");
            System.Console.WriteLine();

            // This dumps the encoded form of the string, which gives the same bytes as
            // pbPlaintext.
            System.Console.WriteLine(ToBinaryString(m_strSecret));
            System.Console.WriteLine();

            // The wrapper encrypts and decrypts this buffer as a whole. That is unlike the .NET
            // tests, which go through the chunking helpers.
            byte[] pbCiphertext=RSA.EncryptPrivateKey(pbPlaintext);

            System.Console.WriteLine("Encrypted secret:");

            System.Console.WriteLine(ToBinaryString(pbCiphertext));
            System.Console.WriteLine();

            byte[] pbPlaintext2=RSA.DecryptPrivateKey(pbCiphertext);

            System.Console.WriteLine("Decrypted secret:");
            System.Console.WriteLine(Encoding.Unicode.GetString(pbPlaintext2));
            System.Console.WriteLine(ToBinaryString(pbPlaintext2));
            System.Console.WriteLine();        
        }


        /// <summary>
        ///  This unit test will demonstrate that
        ///  RSAES_PKCS15 can correctly decrypt RSACryptoServiceProvider's
        ///  encrypted data.
        /// </summary>
        private void Test_EncryptDotNetDecryptCryptoPP()
        {
            System.Console.WriteLine("-----------------------------------");
            System.Console.WriteLine(" Test_EncryptDotNetDecryptCryptoPP");
            System.Console.WriteLine("-----------------------------------");
            System.Console.WriteLine();

            // Create a RSAES_PKCS15 class, which will generate new key material on construction
            RSAES_PKCS15 oRSA=new RSAES_PKCS15();

            RSACryptoServiceProvider oMsRSA=new RSACryptoServiceProvider();

            // Give .NET the public key from the key material CryptoPP generated
            byte[] Modulus=null;
            byte[] Exponent=null;
            // Both arrays start null and are filled through ref by the wrapper. They are handed to
            // .NET unchanged, so the wrapper has to return the same big-endian layout that
            // RSAParameters uses.
            oRSA.GetPublicKey(ref Modulus, ref Exponent);

            RSAParameters P=new RSAParameters();
            P.Modulus=Modulus;
            P.Exponent=Exponent;

            // Only the public half is imported here, so oMsRSA can encrypt but not decrypt.
            // Decryption is left to oRSA, which holds the private key.
            oMsRSA.ImportParameters(P);


            // The Microsoft crypto primitives work with ASCII or UNICODE
            // buffers, so convert our string accordingly
            byte[] pbPlaintext=Encoding.Unicode.GetBytes(m_strSecret.ToCharArray());

            System.Console.WriteLine("Unencrypted secret:");
            System.Console.WriteLine(m_strSecret);

            System.Console.WriteLine(ToBinaryString(pbPlaintext));
            System.Console.WriteLine();

            byte[] pbCiphertext=BlockEncrypt(oMsRSA, pbPlaintext);

            System.Console.WriteLine("Encrypted secret:");

            System.Console.WriteLine(ToBinaryString(pbCiphertext));
            System.Console.WriteLine();

            byte[] pbPlaintext2=oRSA.DecryptPrivateKey(pbCiphertext);

            System.Console.WriteLine("Decrypted secret:");
            System.Console.WriteLine(Encoding.Unicode.GetString(pbPlaintext2));
            System.Console.WriteLine(ToBinaryString(pbPlaintext2));
            System.Console.WriteLine();        

        }

        /// <summary>
        ///  This unit test will demonstrate that
        ///  RSACryptoServiceProvider can correctly decrypt RSAES_PKCS15's
        ///  encrypted data.
        /// </summary>
        private void Test_EncryptCryptoPPDecryptDotNet()
        {
            System.Console.WriteLine("-----------------------------------");
            System.Console.WriteLine(" Test_EncryptCryptoPPDecryptDotNet");
            System.Console.WriteLine("-----------------------------------");
            System.Console.WriteLine();

            // Create a RSAES_PKCS15 class, which will generate new key material on construction
            RSAES_PKCS15 oRSA=new RSAES_PKCS15();

            RSACryptoServiceProvider oMsRSA=new RSACryptoServiceProvider();

            // The .NET Framework will output the key material in RSAParameter objects in
            // big endian format - note that the private key material is NOT included,
            // as it is not needed for encryption operations
            RSAParameters KeyParams=oMsRSA.ExportParameters(false);

            byte[] Modulus=KeyParams.Modulus;
            byte[] Exponent=KeyParams.Exponent;

            // Give CryptoPP the public key from key material .NET provided
            oRSA.SetPublicKey(Modulus, Exponent);


            // The Microsoft crypto primitives work with ASCII or UNICODE
            // buffers, so convert our string accordingly
            byte[] pbPlaintext=Encoding.Unicode.GetBytes(m_strSecret.ToCharArray());

            System.Console.WriteLine("Unencrypted secret:");
            System.Console.WriteLine(m_strSecret);

            System.Console.WriteLine(ToBinaryString(pbPlaintext));
            System.Console.WriteLine();

            byte[] pbCiphertext=oRSA.EncryptPublicKey(pbPlaintext);

            System.Console.WriteLine("Encrypted secret:");

            System.Console.WriteLine(ToBinaryString(pbCiphertext));
            System.Console.WriteLine();


            byte[] pbPlaintext2=BlockDecrypt(oMsRSA, pbCiphertext);

            System.Console.WriteLine("Decrypted secret:");
            System.Console.WriteLine(Encoding.Unicode.GetString(pbPlaintext2));
            System.Console.WriteLine(ToBinaryString(pbPlaintext2));
            System.Console.WriteLine();        
        }
        #endregion Main Unit Tests



        #region Helper Methods
        public static string ToBinaryString(byte[] buffer)
        {
            // Empty input returns a fixed message, so the padding arithmetic below never runs with
            // a zero length.
            if(buffer.Length<=0)
                return "Zero length buffer.\r\n";

            // Hexdumps produce 19 bytes per line
            const int nBytesPerLine=19;

            StringBuilder s=new StringBuilder();
            StringBuilder s2=new StringBuilder(nBytesPerLine*3);
            StringBuilder s3=new StringBuilder(nBytesPerLine*3);

            for(int i=0; i<buffer.Length; i++)
            {
                // A line is flushed before the first byte of each new group of 19, so a full last
                // line is only written after the loop.
                if(i>0 && i%nBytesPerLine==0)
                {
                    // Output the info so far
                    s.Append(s2.ToString());
                    s.Append(" ");
                    s.Append(s3.ToString());
                    s.Append("\r\n");

                    s2=new StringBuilder(nBytesPerLine*3);
                    s3=new StringBuilder(nBytesPerLine*3);
                }

                // Output the hex value at the appropriate place
                s2.Append(buffer[i].ToString("X2"));
                s2.Append(" ");

                // Output the ASCII value at the appropriate place
                if(buffer[i]>=32 && buffer[i]<=126)
                    s3.Append(Encoding.ASCII.GetString(buffer, i, 1));
                else
                    s3.Append(".");
            }
            // Short last lines are padded with three spaces per missing byte (two hex digits plus
            // a space). This keeps the ASCII column aligned with the full lines above.
            if(buffer.Length%nBytesPerLine!=0)
            {
                // Add any required padding

                for( int i=0; i<(nBytesPerLine-buffer.Length%nBytesPerLine); i++)
                    s2.Append("   ");
            }

            // Output the final info
            s.Append(s2.ToString());
            s.Append(" ");
            s.Append(s3.ToString());
            s.Append("\r\n");

            return s.ToString();
        }

        public static string ToBinaryString(string str)
        {
            return ToBinaryString(Encoding.Unicode.GetBytes(str.ToCharArray()));
        }

        /// <summary>
        /// Encrypts an arbitary length buffer with the supplied MSCrypto RSA key.
        /// </summary>
        /// <param name="RSA"></param>
        /// <param name="pbBuffer"></param>
        /// <returns></returns>
        public byte[] BlockEncrypt(RSACryptoServiceProvider RSA, byte[] pbBuffer)
        {
            // MSCrypto does not support buffers > 128 bytes, so we need to chunk explicitly
            MemoryStream ciphertext=new MemoryStream();

            // MSCrypto only supports PKCS1 padding, we take our size down 11 bytes from the modulus (Win2K compatible behaviour)
            int nOptimalSize=RSA.ExportParameters(false).Modulus.Length-11;

            int nBufferLen=pbBuffer.Length;
            // Ceiling division: one segment per full block of nOptimalSize bytes plus one for any
            // remainder. With a 128-byte modulus the block is 117 bytes, so a 234-byte plaintext
            // gives 2 segments and a 235-byte one gives 3. An empty buffer gives 0 segments and an
            // empty result.
            int nSegments=nBufferLen%nOptimalSize == 0 ? nBufferLen/nOptimalSize : nBufferLen/nOptimalSize+1;
            int nSize=0;

            for(int i=0; i<nSegments; i++)
            {
                // Every segment is nOptimalSize bytes except the last, which takes whatever is
                // left. In the 235-byte example that leaves 1 byte for the third segment.
                int nBytes= i==(nSegments-1) ? nBufferLen-i*nOptimalSize : nOptimalSize;
                byte[] temp=new byte[nBytes];
                Array.Copy(pbBuffer, i*nOptimalSize, temp, 0, nBytes);

                // The false argument selects PKCS#1 v1.5 padding rather than OAEP. That is the
                // padding RSAES_PKCS15 expects in the cross tests, so changing it breaks them.
                byte[] temp2=RSA.Encrypt(temp, false);

                ciphertext.Write(temp2, 0, temp2.Length);
                // Each segment's ciphertext is modulus-sized however short its input was, so the
                // output is nSegments times the modulus length. The 235-byte example gives 3 * 128
                // = 384 bytes.
                nSize+=temp2.Length;
            }


            // Make a buffer of exact size to output to the user
            byte[] pbCiphertext=new byte[nSize];

            // Take the data we've encrypted on and put it into the returned buffer
            ciphertext.Seek(0, SeekOrigin.Begin);
            // The stream holds exactly nSize bytes and has been rewound, so this fills the whole
            // result array.
            ciphertext.Read(pbCiphertext, 0, nSize);

            return pbCiphertext;
        }

        /// <summary>
        /// Decrypts an arbitary length buffer with the supplied MSCrypto RSA key.
        /// </summary>
        /// <param name="RSA"></param>
        /// <param name="pbBuffer"></param>
        /// <returns></returns>
        public byte[] BlockDecrypt(RSACryptoServiceProvider RSA, byte[] pbBuffer)
        {
            // MSCrypto does not support buffers > 128 bytes, so we need to chunk explicitly
            MemoryStream plaintext=new MemoryStream();

            // Each encrypted block is exactly the size of the modulus
            int nOptimalSize=RSA.ExportParameters(false).Modulus.Length;

            int nBufferLen=pbBuffer.Length;
            // This counts ciphertext blocks the same way the encrypt side counts plaintext blocks.
            // Input whose length is not a whole multiple of the modulus leaves a short final
            // block, and Decrypt is handed that short block as it is.
            int nSegments=nBufferLen%nOptimalSize == 0 ? nBufferLen/nOptimalSize : nBufferLen/nOptimalSize+1;
            int nSize=0;

            for(int i=0; i<nSegments; i++)
            {
                // This split only lines up with BlockEncrypt's output because each ciphertext
                // block there is exactly one modulus long.
                int nBytes= i==(nSegments-1) ? nBufferLen-i*nOptimalSize : nOptimalSize;
                byte[] temp=new byte[nBytes];
                Array.Copy(pbBuffer, i*nOptimalSize, temp, 0, nBytes);

                // This must use the same padding mode as the encryption side. A block padded
                // differently, or encrypted under another key, makes Decrypt throw.
                byte[] temp2=RSA.Decrypt(temp, false);

                plaintext.Write(temp2, 0, temp2.Length);
                nSize+=temp2.Length;
            }


            // Make a buffer of exact size to output to the user
            byte[] pbPlaintext=new byte[nSize];

            // Take the data we've decrypted and put it into the returned buffer
            plaintext.Seek(0, SeekOrigin.Begin);
            // nSize is the sum of the decrypted block lengths, so this reads back every byte that
            // was written.
            plaintext.Read(pbPlaintext, 0, nSize);

            return pbPlaintext;
        }

        private void CreateKeysToClipboard()
        {
            // Create a new 1024 bit key pair and output it as XML, plus the base64 modulus and public exponent
            RSACryptoServiceProvider RSA=new RSACryptoServiceProvider(1024);
            // The export includes the private parameters, but only the modulus and exponent are
            // taken from it. The full key is written out by ToXmlString(true).
            RSAParameters RSAParams=RSA.ExportParameters(true);

            string base64Modulus=Convert.ToBase64String(RSAParams.Modulus);
            string base64Exponent=Convert.ToBase64String(RSAParams.Exponent);
            string RSAParamsXML=RSA.ToXmlString(true);
            string RSAParamsAll=RSAParamsXML+"\r\nModulus = " + base64Modulus + "\r\nExponent = " + base64Exponent;

            // The clipboard calls need the single-threaded apartment that the [STAThread]
            // attribute on Main provides.
            Clipboard.Clear();
            Clipboard.SetText(RSAParamsAll);
            System.Console.WriteLine(RSAParamsAll);
        }
        #endregion
    }
}
