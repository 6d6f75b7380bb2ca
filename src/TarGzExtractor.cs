/*
 * Unpacks a gzip-compressed tar archive held in memory into a folder, creating the folder first
 * and decompressing while the tar reader consumes the stream.
 */
using System.Formats.Tar;
using System.IO.Compression;

namespace TalmeLia
{
	public class TarGzExtractor : IArchiveExtractor
	{
		public void Extract(byte[] archive, string destinationFolder, bool overwrite = true)
		{
			Directory.CreateDirectory(destinationFolder);

			using (var archiveStream = new MemoryStream(archive))
			using (var gzipStream = new GZipStream(archiveStream, CompressionMode.Decompress))
			{
				TarFile.ExtractToDirectory(gzipStream, destinationFolder, overwrite);
			}
		}
	}
}
