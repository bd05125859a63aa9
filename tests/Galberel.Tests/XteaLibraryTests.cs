/*
 * Checks the string, byte, block and code page 852 entry points of XteaLibrary against a fixed
 * 16-character key and a sample receipt line. Every test encrypts and then decrypts with the same
 * instance and expects the original back. One test also decrypts with a different key and expects
 * a different result.
 */
using System.Text;
using XteaLibraryDotNet;
using Xunit;

namespace Galberel.Tests
{
    public class XteaLibraryTests
    {
        const string Key = "0123456789abcdef";
        const string Text = "Fiskalni racun 42: 17,50 KM";
        readonly XteaLibrary _xtea = new XteaLibrary();

        [Fact]
        public void StringCryptRoundTripsAndWrongKeyDoesNot()
        {
            string crypted = _xtea.XteaCrypt(Text, Key);

            Assert.NotEqual(Text, crypted);
            Assert.Equal(Text, _xtea.XteaDecrypt(crypted, Key));
            Assert.NotEqual(Text, _xtea.XteaDecrypt(crypted, "fedcba9876543210"));
        }

        [Fact]
        public void ByteCryptRoundTrips()
        {
            byte[] plain = Encoding.ASCII.GetBytes(Text);
            // The output buffer needs the size getCryptedSizePlusByte gives, and the same size is
            // passed to both encrypt and decrypt.
            int size = _xtea.getCryptedSizePlusByte(plain.Length);
            byte[] crypted = new byte[size];
            _xtea.XteaCrypt(plain, plain.Length, crypted, size, Key);

            byte[] decrypted = new byte[size];
            _xtea.XteaDecrypt(crypted, size, decrypted, Key);

            Assert.Equal(Text, Encoding.ASCII.GetString(decrypted, 0, plain.Length));
            // The byte just past the plain text must come back as zero, which is why the size
            // carries a spare byte.
            Assert.Equal(0, decrypted[plain.Length]);
        }

        [Fact]
        public void BlocksOfSevenBecomeBlocksOfEightAndRoundTrip()
        {
            byte[] plain = Encoding.ASCII.GetBytes(Text);

            byte[] crypted = _xtea.CryptInBlocks(plain, Key);

            // Every 7 input bytes become one 8-byte block, with a partial block rounded up. Text
            // is 27 bytes, so (27 + 6) / 7 = 4 blocks, giving 32 bytes.
            Assert.Equal((plain.Length + 6) / 7 * 8, crypted.Length);
            Assert.Equal(plain, _xtea.DecryptInBlocks(crypted, Key));

            // Zero bytes inside the data must survive the round trip, so padding cannot be told
            // apart by a zero terminator.
            byte[] binary = { 1, 0, 2, 3, 4, 5, 0, 6, 7, 0, 8, 9 };
            Assert.Equal(binary, _xtea.DecryptInBlocks(_xtea.CryptInBlocks(binary, Key), Key));

            byte[] sixteen = Encoding.ASCII.GetBytes("0123456789ABCDEF");
            // The third argument sets the input block to 8 bytes, and DecryptInBlocks still
            // restores the data without being told that size.
            Assert.Equal(sixteen, _xtea.DecryptInBlocks(_xtea.CryptInBlocks(sixteen, Key, 8), Key));
        }

        [Fact]
        public void NativeDecryptReadsCode852Text()
        {
            var cp852 = Encoding.GetEncoding(852);
            byte[] plain = cp852.GetBytes("Šifra čćžđ");
            int size = _xtea.getCryptedSizePlusByte(plain.Length);
            byte[] crypted = new byte[size];
            _xtea.XteaCrypt(plain, plain.Length, crypted, size, Encoding.ASCII.GetBytes(Key));

            // The encrypted bytes are read as a code page 852 string before decryption, and the
            // accented letters must come back intact.
            Assert.Equal("Šifra čćžđ", _xtea.XteaNativeDecrypt(cp852.GetString(crypted), Key));
        }
    }
}
