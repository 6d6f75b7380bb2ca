// Stand-in for the web servers the program reaches and these machines cannot: the support report
// server that the self-test dialog sends its report to (Reports.cs) and the update server that the
// firmware upgrade asks (Updates.cs). It listens on the loopback address only and answers one
// request at a time, handing each to the handler of its path (or of the folder a path ending in
// "/" names).
//   --port N       port on 127.0.0.1 (default 8780)
//   --reports DIR  folder the reports are stored in (default ./reports)
//   --limit N      reports one contact may send; past that the answer is 429 (default 5)
//   --firmware DIR folder of the firmware files the update server offers (default ./firmware)
using System.Net;
using System.Text;
using WebServer;

int port = 8780;
string reportsFolder = "reports";
int limit = 5;
string firmwareFolder = "firmware";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--port": port = int.Parse(args[i + 1]); break;
        case "--reports": reportsFolder = args[i + 1]; break;
        case "--limit": limit = int.Parse(args[i + 1]); break;
        case "--firmware": firmwareFolder = args[i + 1]; break;
        // Options of further stand-in servers go here.
        default: throw new ArgumentException($"unknown option {args[i]}");
    }
}

var reports = new Reports(reportsFolder, limit);
var updates = new Updates(firmwareFolder);
var routes = new Dictionary<string, Action<HttpListenerContext>>
{
    ["/api/v1/support/upload"] = reports.Upload,
    [Updates.MANIFEST_PATH] = updates.Manifest,
    [Updates.FIRMWARE_PATH] = updates.Firmware,
    // Routes of further stand-in servers go here, each path to its handler.
};

using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.Error.WriteLine($"Web server stand-in on http://127.0.0.1:{port}/");

while (true)
{
    var context = listener.GetContext();
    try
    {
        string path = context.Request.Url.AbsolutePath;
        if (routes.TryGetValue(path, out var handler) || routes.TryGetValue(path[..(path.LastIndexOf('/') + 1)], out handler))
        {
            handler(context);
        }
        else
        {
            Answer(context, HttpStatusCode.NotFound, "no such path");
        }
    }
    catch (Exception ex)
    {
        // The request is dropped; the server goes on with the next one.
        Console.Error.WriteLine($"{context.Request.Url.AbsolutePath}: {ex.Message}");
        context.Response.Abort();
    }
}

partial class Program
{
    /// <summary>Answers the request with a status and a line of text, and ends it.</summary>
    public static void Answer(HttpListenerContext context, HttpStatusCode status, string text)
    {
        var body = Encoding.UTF8.GetBytes(text + "\n");
        context.Response.StatusCode = (int)status;
        context.Response.ContentType = "text/plain; charset=utf-8";
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }
}
