/*
 * These tests drive the Tester program's private Main through reflection and capture what it
 * writes to the console. They check the demonstration output, the createkeys mode (XML key,
 * printed modulus and clipboard copy), the hex-dump formatting and the block count chosen by
 * BlockEncrypt.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Tester;
using Xunit;

namespace Tests
{
    // One class, so its tests never share the captured console at the same time.
    public class TesterTests
    {
        private static string RunMain(params string[] args)
        {
            // The writer in place before the swap is kept so that the finally block can put it
            // back, even when Main throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Main is private, so it is found through reflection. An exception thrown inside
                // Main arrives wrapped in a TargetInvocationException.
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void EachDemonstrationDecryptsTheSecret()
        {
            string secret = (string)typeof(Program).GetField("m_strSecret", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(new Program());
            string[] parts = RunMain().Split(new[] { "Decrypted secret:" + Environment.NewLine }, StringSplitOptions.None);

            // Five parts means the marker appears four times, once per demonstration, and each
            // text after it must begin with the secret.
            Assert.Equal(5, parts.Length);
            foreach (string part in parts.Skip(1))
                Assert.StartsWith(secret + Environment.NewLine, part);
        }

        [Fact]
        public void CreateKeysPrintsALoadableKeyAndCopiesIt()
        {
            string output = RunMain("createkeys");
            string[] lines = output.Split(new[] { "\r\n" }, StringSplitOptions.None);
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            // The first output line is the key XML and the second is the printed modulus.
            RSA.FromXmlString(lines[0]);

            // Exporting the private parameters throws where the XML holds only the public key.
            Assert.Equal("Modulus = " + Convert.ToBase64String(RSA.ExportParameters(true).Modulus), lines[1]);
            // The clipboard holds the output without its final newline.
            Assert.Equal(output, Clipboard.GetText() + Environment.NewLine);
        }

        [Fact]
        public void ToBinaryStringPadsTheLastLine()
        {
            byte[] buffer = Encoding.ASCII.GetBytes(new string('A', 19) + "\0");
            // Each dump line holds 19 bytes. The 20th byte, a NUL, starts a second line that is
            // padded by 18 three-character gaps so the text column lines up, and the NUL is
            // printed as '.'.
            string expected = string.Concat(Enumerable.Repeat("41 ", 19)) + " " + new string('A', 19) + "\r\n"
                              + "00 " + new string(' ', 18 * 3) + " .\r\n";

            Assert.Equal(expected, Program.ToBinaryString(buffer));
            Assert.Equal("Zero length buffer.\r\n", Program.ToBinaryString(new byte[0]));
        }

        [Fact]
        public void BlockEncryptAddsABlockPastTwoFullOnes()
        {
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(1024);

            // With 117 bytes per block, 234 bytes fill exactly two blocks (256 bytes out), and 235
            // bytes need a third block (384 bytes).
            Assert.Equal(2 * 128, new Program().BlockEncrypt(RSA, new byte[234]).Length);
            Assert.Equal(3 * 128, new Program().BlockEncrypt(RSA, new byte[235]).Length);
        }
    }
}
