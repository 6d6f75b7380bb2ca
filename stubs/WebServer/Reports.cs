// Stand-in for the support report server: takes the self-test report the program posts (JSON with
// customer, referenceContact, structVersion and systemLog, the report's JSON in base64) and stores
// it, with the log decoded, as a file in the reports folder. One contact may send up to the limit;
// further reports from it are answered 429 (too many requests) and not stored.
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebServer;

public class Reports
{
    private readonly string folder;
    private readonly int limit;
    private readonly Dictionary<string, int> sentBy = new();

    public Reports(string folder, int limit)
    {
        this.folder = folder;
        this.limit = limit;
        Directory.CreateDirectory(folder);
    }

    public void Upload(HttpListenerContext context)
    {
        JsonObject report;
        string contact;
        try
        {
            using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            report = JsonNode.Parse(reader.ReadToEnd()).AsObject();
            contact = (string)report["referenceContact"];
            string log = Encoding.UTF8.GetString(Convert.FromBase64String((string)report["systemLog"]));
            report["systemLog"] = JsonNode.Parse(log);
            ArgumentException.ThrowIfNullOrEmpty(contact, "referenceContact");
        }
        catch (Exception ex)
        {
            Program.Answer(context, HttpStatusCode.BadRequest, $"cannot decode the report: {ex.Message}");
            return;
        }

        int sent = sentBy.GetValueOrDefault(contact);
        if (sent >= limit)
        {
            Program.Answer(context, HttpStatusCode.TooManyRequests, $"{contact} has reached the limit of {limit} reports");
            return;
        }

        string file = Path.Combine(folder, $"report-{DateTime.Now:yyyyMMdd-HHmmss-fff}.json");
        File.WriteAllText(file, report.ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        sentBy[contact] = sent + 1;
        Console.Error.WriteLine($"Report from {contact} stored in {file}");
        Program.Answer(context, HttpStatusCode.OK, $"stored {Path.GetFileName(file)}");
    }
}
