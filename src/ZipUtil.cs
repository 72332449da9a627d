using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// ZipString gives base64 text of the gzip-compressed UTF-8 string (kept as a cloud record);
/// UnzipString reverses it. Unzip extracts a downloaded .zip into a folder, overwriting files.
/// </summary>
public static class ZipUtil
{
    public static string ZipString(string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        using (var output = new MemoryStream())
        {
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }
    }

    public static string UnzipString(string zipped)
    {
        using (var input = new MemoryStream(Convert.FromBase64String(zipped)))
        using (var gzip = new GZipStream(input, CompressionMode.Decompress))
        using (var reader = new StreamReader(gzip, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }

    public static void Unzip(string zipFilePath, string folder)
    {
        Directory.CreateDirectory(folder);
        ZipFile.ExtractToDirectory(zipFilePath, folder, true);
    }
}
