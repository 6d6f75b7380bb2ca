namespace TalmeLia;

/// <summary>
/// Unpacks an archive held in memory into a folder.
/// </summary>
public interface IArchiveExtractor
{
    void Extract(byte[] archive, string destinationFolder, bool overwrite = true);
}
