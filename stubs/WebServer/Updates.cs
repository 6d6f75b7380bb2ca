// Stand-in for the update server: the version manifest the program's VersionChecker reads
// (/software/versions), built on each request from the firmware files in a folder, and those
// files (/software/firmware/NAME). A file is named TYPE_REVISION_VERSION.bin, e.g.
// elreto_9_3.3.0.bin: firmware type, hardware revision and version; other files are left out. Each
// type lists its revisions in ascending order (revision 0, unknown, takes the last), each with
// its highest version, whose build number is packed as the program packs it (3.2.14 is 3002014).
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebServer;

public class Updates
{
    public const string MANIFEST_PATH = "/software/versions", FIRMWARE_PATH = "/software/firmware/";

    private readonly string folder;

    public Updates(string folder)
    {
        this.folder = folder;
        Directory.CreateDirectory(folder);
    }

    public void Manifest(HttpListenerContext context)
    {
        var firmwares = Directory.GetFiles(folder, "*.bin")
            .Select(file => (name: Path.GetFileName(file), parts: Path.GetFileNameWithoutExtension(file).Split('_')))
            .Where(f => f.parts.Length == 3 && uint.TryParse(f.parts[1], out _) && Build(f.parts[2]) > 0)
            .GroupBy(f => f.parts[0])
            .Select(type => new JsonObject
            {
                ["type"] = type.Key,
                ["hw_revisions"] = new JsonArray(type.GroupBy(f => uint.Parse(f.parts[1])).OrderBy(rev => rev.Key).Select(rev =>
                {
                    var latest = rev.MaxBy(f => Build(f.parts[2]));
                    return (JsonNode)new JsonObject
                    {
                        ["id"] = rev.Key.ToString(),
                        ["latest_version_build"] = Build(latest.parts[2]),
                        ["latest_version_string"] = latest.parts[2],
                        ["latest_version_link"] = $"http://{context.Request.Url.Authority}{FIRMWARE_PATH}{latest.name}",
                    };
                }).ToArray()),
            });
        var manifest = new JsonObject { ["version"] = 1, ["firmwares"] = new JsonArray(firmwares.ToArray<JsonNode>()) };

        var body = JsonSerializer.SerializeToUtf8Bytes(manifest, new JsonSerializerOptions { WriteIndented = true });
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    public void Firmware(HttpListenerContext context)
    {
        string file = Path.Combine(folder, Path.GetFileName(context.Request.Url.AbsolutePath));
        if (!File.Exists(file))
        {
            Program.Answer(context, HttpStatusCode.NotFound, "no such firmware");
            return;
        }
        var body = File.ReadAllBytes(file);
        context.Response.ContentType = "application/octet-stream";
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body);
        context.Response.Close();
        Console.Error.WriteLine($"Sent {Path.GetFileName(file)}");
    }

    /// <summary>MAJOR.MINOR.FIX packed with three decimal digits a part; 0 when it is no version.</summary>
    private static uint Build(string version)
    {
        var p = version.Split('.');
        return p.Length == 3 && uint.TryParse(p[0], out uint major) && uint.TryParse(p[1], out uint minor) && uint.TryParse(p[2], out uint fix)
            ? major * 1000000 + minor * 1000 + fix : 0;
    }
}
