/*
 * Takes a text and a 16-character key from the command line, prints the text encrypted with
 * XteaLibrary and then that result decrypted again, and returns 1 on bad arguments.
 */
using System;

namespace XteaLibraryDotNet.Example
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2 || args[1].Length != 16)
            {
                Console.WriteLine("usage: XteaLibraryDotNet.Example.exe <text> <16-character key>");
                return 1;
            }

            XteaLibrary xtea = new XteaLibrary();
            string crypted = xtea.XteaCrypt(args[0], args[1]);
            Console.WriteLine(crypted);
            Console.WriteLine(xtea.XteaDecrypt(crypted, args[1]));
            return 0;
        }
    }
}
