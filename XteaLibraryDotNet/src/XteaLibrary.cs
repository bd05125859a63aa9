/*
 * Wraps a native XTEA and Base64 library through P/Invoke and builds convenience methods on top of
 * it. Size helpers ask the native side how large the ciphertext, Base64 and plaintext buffers must
 * be. The string methods use those sizes to allocate buffers, then either encrypt and
 * Base64-encode, or Base64-decode and decrypt. Text becomes bytes through ASCII, except on the
 * native-decrypt path, which uses code page 852, and every string result is cut at its first null
 * character. The block methods split a byte array into fixed-size chunks, encrypt or decrypt each
 * chunk on its own, and join the results.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace XteaLibraryDotNet
{
    public class XteaLibrary
    {
        /// <summary>
        /// The last argument selects the direction: every encrypting wrapper below passes 1 and
        /// every decrypting one passes 0. The caller allocates output and states its size.
        /// </summary>
        [DllImport("libxtea.dll", EntryPoint = "xtea_crypt")]
        public static extern int xtea_crypt(byte[] input, int input_size, byte[] output, int output_size, byte[] key, byte mode);
        
        [DllImport("libxtea.dll", EntryPoint = "base64_encode")]
        public static extern int base64_encode(byte[] input, byte[] output, int len, byte newline_flag);

        [DllImport("libxtea.dll", EntryPoint = "base64_decode")]
        public static extern int base64_decode(byte[] input, byte[] output, int len);
        
        [DllImport("libxtea.dll", EntryPoint = "GetCryptedSize")]
        public static extern int GetCryptedSize(int len);
        
        [DllImport("libxtea.dll", EntryPoint = "GetCryptedSizePlusByte")]
        public static extern int GetCryptedSizePlusByte(int len);

        [DllImport("libxtea.dll", EntryPoint = "GetBase64Size")]
        public static extern int GetBase64Size(int n);
        
        [DllImport("libxtea.dll", EntryPoint = "GetPlainSize")]
        public static extern int GetPlainSize(int n);

        public void XteaGetBase64Size()
        {
            int size = 176;
            int cryptedSize = this.getCryptedSize(size);
            int cryptedSizePlusByte = this.getCryptedSizePlusByte(size);
            int sizeBase64 = this.getBase64Size(cryptedSizePlusByte);
        }
        
        public int XteaCrypt(byte[] input, int inputSize, byte[] output, int outputSize, byte[] key)
        {
            return xtea_crypt(input, inputSize, output, outputSize, key, 1);
        }
        
        public int XteaCrypt(byte[] input, int inputSize, byte[] output, int outputSize, string key)
        {
            byte[] keyBytes = Encoding.ASCII.GetBytes(key);
            return xtea_crypt(input, inputSize, output, outputSize, keyBytes, 1);
        }
        
        /// <summary>
        /// inputSize is passed as the output size as well, so output must hold at least inputSize
        /// bytes.
        /// </summary>
        public int XteaDecrypt(byte[] input, int inputSize, byte[] output, string key)
        {
            byte[] keyBytes = Encoding.ASCII.GetBytes(key);
            return xtea_crypt(input, inputSize, output, inputSize, keyBytes, 0);
        }
        
        /// <summary>
        /// Encrypts the ASCII bytes into a buffer sized by GetCryptedSizePlusByte, then
        /// Base64-encodes them with newline flag 0 into a buffer sized by GetBase64Size. It returns
        /// only the text before the first null, so zero bytes left in the Base64 buffer are cut
        /// off.
        /// </summary>
        public string XteaCrypt(string input, string key)
        {
            int cryptedSize = this.getCryptedSizePlusByte(input.Length);
            int sizeBase64 = this.getBase64Size(cryptedSize);
            
            byte[] keyBytes = Encoding.ASCII.GetBytes(key);

            byte[] inputBytes = Encoding.ASCII.GetBytes(input);
            byte[] cryptedBin = new byte[cryptedSize];
            xtea_crypt(inputBytes, input.Length, cryptedBin, cryptedSize, keyBytes, 1);
            
            byte[] base64 = new byte[sizeBase64];
            base64_encode(cryptedBin, base64, cryptedSize, 0);
            
            string crypted = Encoding.ASCII.GetString(base64);
            
            // IndexOf returns -1 when there is no null, and Remove(-1) then throws; the empty
            // catch keeps the whole string. The same pattern trims the results of the two decrypt
            // methods below.
            try
            {
                crypted = crypted.Remove(crypted.IndexOf("\0"));
            }
            catch(Exception)
            {
            }
            return crypted;
        }
        
        /// <summary>
        /// Reverses the string XteaCrypt: the Base64 text is decoded into a buffer of GetPlainSize
        /// bytes, and that whole buffer is decrypted and cut at its first null.
        /// </summary>
        public string XteaDecrypt(string input, string key)
        {
            int cryptedSize = this.getCryptedSizePlusByte(input.Length);
            int plainSize = this.getPlainSize(cryptedSize);
            
            byte[] keyBytes = Encoding.ASCII.GetBytes(key);
            
            byte[] inputBytes = Encoding.ASCII.GetBytes(input);
            byte[] cryptedBin = new byte[plainSize];
            
            base64_decode(inputBytes, cryptedBin, inputBytes.Length);

            byte[] plainBin = new byte[plainSize];
            xtea_crypt(cryptedBin, plainSize, plainBin, plainSize, keyBytes, 0);
            
            string plain = Encoding.ASCII.GetString(plainBin);
            
            try
            {
                plain = plain.Remove(plain.IndexOf("\0"));
            }
            catch(Exception)
            {
            }
            
            return plain;
        }
    
        /// <summary>
        /// Takes ciphertext carried directly in a string, one byte per character under code page
        /// 852, with no Base64 step. The bytes are zero-padded up to GetCryptedSize of the
        /// character count, so the native call always receives a buffer of the size it is told.
        /// </summary>
        public string XteaNativeDecrypt(string input, string key)
        {
            int size = this.getCryptedSize(input.Length);
            
            var cp852 = Encoding.GetEncoding(852); // Central European (DOS) code page required for XTEA crypting/decrypting
            
            byte[] keyBytes = cp852.GetBytes(key);    
            byte[] cryptedBin = cp852.GetBytes(input);
            if (cryptedBin.Length < size)
            {
                Array.Resize(ref cryptedBin, size);
            }
            byte[] plainBin = new byte[size];
            
            xtea_crypt(cryptedBin, size, plainBin, size, keyBytes, 0);
            string plain = cp852.GetString(plainBin);

            try
            {
                plain = plain.Remove(plain.IndexOf("\0"));
            }
            catch(Exception)
            {
            }
            
            return plain;
        }
        
        /// <summary>
        /// This wrapper and the three below only forward to the native size functions.
        /// </summary>
        public int getCryptedSize(int n)
        {
            return GetCryptedSize(n);
        }
        
        public int getCryptedSizePlusByte(int n)
        {
            return GetCryptedSizePlusByte(n);
        }
        
        public int getBase64Size(int n)
        {
            return GetBase64Size(n);
        }
        
        public int getPlainSize(int n)
        {
            return GetPlainSize(n);
        }
        
        /// <summary>
        /// Reads the input blockSize bytes at a time and encrypts each chunk into
        /// GetCryptedSize(blockSize) bytes. A short last chunk is still encrypted as a full block,
        /// because inputBlock is freshly zeroed. With blockSize 7, a 10-byte input gives chunks of
        /// 7 and of 3 plus four zeros, and the loop stops because 3 is not 7. A 14-byte input reads
        /// 7, 7, then 0, and the empty read adds nothing.
        /// </summary>
        public byte[] CryptInBlocks(byte[] input, string cryptKey, int blockSize = 7)
        {
            List<byte> retVal = new List<byte>();
            MemoryStream inputStream = new MemoryStream(input);
            
            int inputLen = blockSize;
            
            while (inputLen == blockSize)
            {
                byte[] inputBlock = new byte[blockSize];

                inputLen = inputStream.Read(inputBlock, 0, blockSize);
                if (inputLen != 0)
                {
                    // The size comes from blockSize rather than inputLen because the whole
                    // zero-filled block is encrypted.
                    int cryptedSize = GetCryptedSize(blockSize);
                    byte[] cryptedBin = new byte[cryptedSize];
            
                    XteaCrypt(inputBlock, blockSize, cryptedBin, cryptedSize, cryptKey);
                    retVal.AddRange(cryptedBin);                    
                }
            }
            return retVal.ToArray();
        }
        
        /// <summary>
        /// Decrypts each blockSize-byte chunk separately with the ASCII key and drops trailing zero
        /// bytes before appending it.
        /// </summary>
        public byte[] DecryptInBlocks(byte[] input, string cryptKey, int blockSize = 8)
        {
            List<byte> retVal = new List<byte>();
            MemoryStream inputStream = new MemoryStream(input);
            
            int inputLen = blockSize;
            
            while (inputLen == blockSize)
            {
                byte[] inputBlock = new byte[blockSize];

                inputLen = inputStream.Read(inputBlock, 0, blockSize);
                if (inputLen != 0)
                {
                    byte[] decryptBin = new byte[blockSize];
                    
                    XteaDecrypt(inputBlock, blockSize, decryptBin, cryptKey);

                    // Zero bytes at the end of a block are its padding; a block that is not the last
                    // keeps at least the blockSize - 1 bytes that CryptInBlocks put in it.
                    int length = Array.FindLastIndex(decryptBin, b => b != 0) + 1;
                    // With blockSize 8, a middle block that decrypts to "abcde" followed by three
                    // zeros keeps 7 bytes: "abcde" plus two zeros. The same block in last position
                    // keeps only 5.
                    if (inputStream.Position < inputStream.Length)
                        length = Math.Max(length, blockSize - 1);
                    Array.Resize(ref decryptBin, length);

                    retVal.AddRange(decryptBin);                    
                }
            }
            return retVal.ToArray();
        }
    }
}
