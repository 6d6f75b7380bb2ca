/*
 * Unpacks a zip archive held in memory into a folder, creating the folder first; extraction fails
 * on an existing file when overwrite is false.
 */
using System.IO.Compression;

namespace TalmeLia;

public class ZipExtractor : IArchiveExtractor
{
    public void Extract(byte[] archive, string destinationFolder, bool overwrite = true)
    {
        Directory.CreateDirectory(destinationFolder);

        using var archiveStream = new MemoryStream(archive);

        using var zipArchive = new ZipArchive(archiveStream, ZipArchiveMode.Read);
        zipArchive.ExtractToDirectory(destinationFolder, overwrite);
    }
}
