// Stand-in for the JumpTrack delivery-tracking API, which can't be reached from here: a small HTTP
// server on 127.0.0.1 that keeps its state in memory. Not project code.
//   POST /<any path>?userid=..&passwd=..  with a <request>: a <manifest> stores each new delivery
//     (op="add"; an id already stored is op="ignore"); a <report><stop-notification max encode-image/>
//     returns up to max stops not reported before, oldest first. Every reply is HTTP 200 with a
//     <response>: <success>full</success>, or <success>none</success> and <errors>.
//   POST /driver/stops  (the driver's handheld app, not rebuilt) records a finished stop for a stored
//     delivery, JSON: {"delivery":"1001.1","signedBy":"..","signature":"<base64>","format":"png",
//     "delivered":{"<product-no>":qty,..},"photo":"<base64>","photoFormat":"jpg","note":"..",
//     "partialReason":".."} (photo, note and partialReason optional); "delivery" may also be an
//     array of ids, for one stop that serves several deliveries under one signature.
//   GET /images/<n>.<format>  serves the images that stops carry; GET /deliveries/<id> a stored delivery.
// Usage: JumpTrack PORT USERID PASSWORD
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

// Each request body is read in full and then handled under one lock on the deliveries dictionary,
// so only one request at a time touches the three in-memory lists. Handle routes by method and
// path. A stop recorded by RecordStop stays unreported until a successful report request returns
// it. Each image takes the next index in images, and its url names that index.
int port = int.Parse(args[0]);
string userId = args[1], password = args[2];
string baseUrl = "http://127.0.0.1:" + port + "/";
var deliveries = new Dictionary<string, XElement>();
var stops = new List<(XElement Stop, bool Reported)>();
var images = new List<(string Base64, string Format)>();
var app = WebApplication.Create();
app.Urls.Add(baseUrl);
app.Run(async context =>
{
    string body = await new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync();
    lock (deliveries)
    {
        Handle(context, body);
    }
});
app.Run();

void Handle(HttpContext context, string body)
{
    HttpRequest request = context.Request;
    string path = request.Path.Value ?? "/";
    if (request.Method == "GET" && path.StartsWith("/images/"))
    {
        int n = int.Parse(Path.GetFileNameWithoutExtension(path));
        Reply(context, 200, Convert.FromBase64String(images[n].Base64), "image/" + images[n].Format);
        return;
    }
    if (request.Method == "GET" && path.StartsWith("/deliveries/"))
    {
        bool stored = deliveries.TryGetValue(Uri.UnescapeDataString(path.Substring(12)), out XElement? delivery);
        Reply(context, stored ? 200 : 404, Encoding.UTF8.GetBytes(delivery?.ToString() ?? ""), "application/xml");
        return;
    }
    if (path == "/driver/stops")
    {
        string? error = RecordStop(JsonDocument.Parse(body).RootElement);
        Reply(context, error == null ? 200 : 404, Encoding.UTF8.GetBytes(error ?? "recorded"), "text/plain");
        return;
    }
    XElement response;
    XElement? xml = null;
    try
    {
        xml = XElement.Parse(body);
    }
    catch (System.Xml.XmlException)
    {
    }
    if (request.Query["userid"] != userId || request.Query["passwd"] != password)
        response = Failure("401", "Invalid user id or password.");
    else if (xml == null || xml.Name != "request")
        response = Failure("400", "The body is not a request.");
    else if (xml.Element("manifest") is XElement manifest)
        response = Manifest(manifest);
    else if (xml.Element("report")?.Element("stop-notification") is XElement notification)
        response = Report(notification);
    else
        response = Failure("400", "Unknown request.");
    Reply(context, 200, Encoding.UTF8.GetBytes(response.ToString()), "application/xml");
}

XElement Failure(string code, string message) =>
    new XElement("response", new XElement("success", "none"),
        new XElement("errors", new XElement("error", new XAttribute("index", 0), new XElement("code", code), new XElement("message", message))));

XElement Manifest(XElement manifest)
{
    var results = new XElement("manifest");
    foreach (XElement stop in manifest.Elements("stop"))
    {
        foreach (XElement delivery in stop.Elements("delivery"))
        {
            string id = (string?)delivery.Element("id") ?? "";
            bool added = !deliveries.ContainsKey(id);
            if (added)
                deliveries[id] = new XElement("stored", manifest.Element("route"), stop.Element("delivery-date"), stop.Element("site"), delivery);
            results.Add(new XElement("delivery", new XAttribute("id", id), new XAttribute("op", added ? "add" : "ignore")));
        }
    }
    return new XElement("response", new XElement("success", "full"), new XElement("results", results));
}

XElement Report(XElement notification)
{
    int max = int.Parse((string?)notification.Attribute("max") ?? "0");
    bool encode = (bool?)notification.Attribute("encode-image") ?? false;
    var reported = new XElement("stop-notification");
    for (int i = 0; i < stops.Count && reported.Elements().Count() < max; i++)
    {
        if (stops[i].Reported) continue;
        stops[i] = (stops[i].Stop, true);
        var stop = new XElement(stops[i].Stop);
        if (!encode) stop.Descendants("base64").Remove();
        reported.Add(stop);
    }
    return new XElement("response", new XElement("success", "full"), new XElement("results", new XElement("report", reported)));
}

string? RecordStop(JsonElement stop)
{
    JsonElement ids = stop.GetProperty("delivery");
    var stopIds = ids.ValueKind == JsonValueKind.Array ? ids.EnumerateArray().Select(id => id.GetString() ?? "").ToList() : new List<string> { ids.GetString() ?? "" };
    string? unknown = stopIds.FirstOrDefault(id => !deliveries.ContainsKey(id));
    if (unknown != null) return "Unknown delivery id " + unknown;
    var signature = new XElement("signature", new XElement("name", stop.GetProperty("signedBy").GetString()),
        new XElement("date", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")),
        new XElement("image", Image(stop.GetProperty("signature").GetString()!, stop.GetProperty("format").GetString()!)));
    stops.Add((new XElement("delivery-stop", signature, stopIds.Select(id => Delivery(stop, id))), false));
    return null;
}

XElement Delivery(JsonElement stop, string id)
{
    XElement sent = deliveries[id].Element("delivery")!;
    int target = 0, final = 0;
    var delivery = new XElement("delivery", new XAttribute("type", (string?)sent.Attribute("type") ?? ""),
        new XElement("id", id), new XElement("delivery-po", (string?)sent.Element("delivery-po") ?? ""));
    var lines = new List<XElement>();
    foreach (XElement line in sent.Elements("delivery-line"))
    {
        string product = (string?)line.Element("product-no") ?? "";
        int qtyTarget = (int?)line.Attribute("qty-target") ?? 0;
        int qtyFinal = stop.TryGetProperty("delivered", out JsonElement delivered) && delivered.TryGetProperty(product, out JsonElement q) ? q.GetInt32() : 0;
        target += qtyTarget;
        final += qtyFinal;
        var result = new XElement("delivery-line", new XAttribute("qty-target", qtyTarget), new XAttribute("qty-final", qtyFinal),
            line.Element("name"), line.Element("product-no"), line.Element("uom"), line.Element("license-plate"));
        if (qtyFinal < qtyTarget && stop.TryGetProperty("partialReason", out JsonElement reason))
            result.Add(new XElement("partial-reason", reason.GetString()));
        lines.Add(result);
    }
    delivery.Add(new XElement("status", new XAttribute("final", true), final == 0 ? "refused" : final < target ? "partial" : "delivered"));
    if (stop.TryGetProperty("note", out JsonElement note)) delivery.Add(new XElement("driver-note", note.GetString()));
    delivery.Add(lines);
    if (stop.TryGetProperty("photo", out JsonElement photo))
        delivery.Add(new XElement("driver-photo", Image(photo.GetString()!, stop.GetProperty("photoFormat").GetString()!)));
    return delivery;
}

object[] Image(string base64, string format)
{
    images.Add((base64, format));
    return new object[] { new XElement("url", baseUrl + "images/" + (images.Count - 1) + "." + format), new XElement("base64", new XAttribute("format", format), base64) };
}

static void Reply(HttpContext context, int status, byte[] bytes, string contentType)
{
    context.Response.StatusCode = status;
    context.Response.ContentType = contentType;
    context.Response.Body.WriteAsync(bytes, 0, bytes.Length).GetAwaiter().GetResult();
}
