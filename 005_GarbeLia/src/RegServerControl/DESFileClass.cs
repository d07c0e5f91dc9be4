/*
 * Reads a whole file into memory, runs it through ClassDesPwd.Transform, and writes the result,
 * replacing any existing output file. If Transform throws, for example when a wrong key makes
 * decryption fail, the output file is not written.
 */
using System.IO;

namespace RegServerControl
{
    /// <summary>
    /// DES文件加解密 (same key rule as ClassDesPwd)
    /// </summary>
    public static class DESFileClass
    {
        public static void EncryptFile(string inFile, string outFile, string key)
        {
            File.WriteAllBytes(outFile, ClassDesPwd.Transform(File.ReadAllBytes(inFile), key, true));
        }

        public static void DecryptFile(string inFile, string outFile, string key)
        {
            File.WriteAllBytes(outFile, ClassDesPwd.Transform(File.ReadAllBytes(inFile), key, false));
        }
    }
}
