/*
 * Reads a whole file into memory as one byte array.
 */
using System.IO;

namespace dorlaVik
{

public static class FileHandler
{
    public static byte[] LoadFileByte(string psFilename)
    {
        return File.ReadAllBytes(psFilename);
    }
}
}
