// Stand-in for the access-control (door lock) server the client in SE_Visit.SALTO talks to over TCP.
// It reads the client's frames ("SMSALTO" + length + "MIT0000  " + POST line + XML request), answers vsn,
// salto_users and import_extuser_detail_put (what export and revoke send) from the users it keeps in memory.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace SyveTor.Stubs;

public class SaltoServer : IDisposable
{
    private static readonly XNamespace Int = "urn:stand-in:int", Vui = "urn:stand-in:vui";
    // Every field the client reads from a user record: a stored record always carries all of them.
    private static readonly string[] Fields = { "pcodpers", "pnompres", "pnompers", "precdiveinfo", "pgpf1pers", "pgpf2pers",
        "pgpf3pers", "pgpf4pers", "pgpf5pers", "phomeo", "pfieldui", "pfieldref", "pdiverause", "pperrippa", "pperrispa", "zones", "tgroups", "locks" };
    private TcpListener? _listener;

    /// <summary>User records (prs elements) by external user id, in id order for paging.</summary>
    public SortedDictionary<string, XElement> Users { get; } = new(StringComparer.Ordinal);
    public int PageSize { get; set; } = 50;
    public int Port { get; private set; }

    public void Start(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    public void Stop() => _listener?.Stop();

    public void Dispose() => Stop();

    public void Load(string path)
    {
        foreach (var prs in XElement.Load(path).Elements("prs"))
            Put(prs);
    }

    public void AddUser(string id, string firstName, string lastName, string romCode = "", bool banned = false) =>
        Put(new XElement("prs", new XElement("pcodpers", id), new XElement("pnompres", firstName), new XElement("pnompers", lastName),
            new XElement("phomeo", banned ? 1 : 0), new XElement("pfieldui", romCode == "" ? 0 : 1), new XElement("pfieldref", romCode)));

    /// <summary>The user's rights as "list/code", e.g. "zones/Z1".</summary>
    public IEnumerable<string> Rights(string id)
    {
        lock (Users)
            return Users[id].Elements().Where(e => e.Name == "zones" || e.Name == "tgroups" || e.Name == "locks")
                .SelectMany(l => l.Elements().Select(r => l.Name + "/" + r.Elements().First().Value)).ToList();
    }

    private void Put(XElement prs)
    {
        var user = new XElement(prs);
        foreach (var field in Fields.Where(f => user.Element(f) == null))
            user.Add(new XElement(field));
        lock (Users)
            Users[user.Element("pcodpers")!.Value] = user;
    }

    private void Serve(TcpClient client)
    {
        using (client)
        {
            client.ReceiveTimeout = 15000;
            var stream = client.GetStream();
            var received = new MemoryStream();
            var chunk = new byte[8192];
            int n;
            while ((n = stream.Read(chunk)) > 0)
            {
                received.Write(chunk, 0, n);
                // The length after "SMSALTO" counts the characters of POST line and request.
                string text = Encoding.UTF8.GetString(received.GetBuffer(), 0, (int)received.Length);
                if (text.Length >= 7 && !text.StartsWith("SMSALTO"))
                    return;
                int mark = text.IndexOf("MIT0000  ", StringComparison.Ordinal);
                if (mark < 7 || !int.TryParse(text[7..mark], out int length))
                    continue;
                string body = text[(mark + 9)..];
                if (body.Length < length)
                    continue;
                stream.Write(Encoding.UTF8.GetBytes(Answer(body[..length])));
                return;
            }
        }
    }

    private string Answer(string body)
    {
        try
        {
            // The request's int: prefix is undeclared; a wrapper declares it.
            var global = XElement.Parse($"<w xmlns:int=\"{Int}\">{body[body.IndexOf('<')..]}</w>").Descendants(Int + "global").Single();
            var fields = global.Element(Int + "fields");
            string? filter = fields?.Element("flt_extuser_id")?.Value;
            switch ((string?)global.Attribute("subint_code"))
            {
                case "vsn":
                    return Reply(new XElement(Vui + "vui", typeof(SaltoServer).Assembly.GetName().Version));
                case "salto_users":
                    lock (Users)
                    {
                        // A detail request (locks/zones wanted) names one user; a list request pages on from an id (inclusive).
                        if (fields?.Element("clocks") != null || fields?.Element("czones") != null)
                            return Reply(Users.TryGetValue(filter ?? "", out var user) ? new XElement(user) : null);
                        var rest = Users.Where(u => filter == null || string.CompareOrdinal(u.Key, filter) >= 0).Select(u => new XElement(u.Value)).ToList();
                        return Reply(rest.Take(PageSize), new XElement("nomof", new XElement("ploseq", rest.Count <= PageSize ? 1 : 0)));
                    }
                case "import_extuser_detail_put":
                    var prs = fields?.Element("prs");
                    if (string.IsNullOrEmpty(prs?.Element("pcodpers")?.Value))
                        return Error(3, "No pcodpers in prs");
                    Put(prs);
                    return Reply();
                default:
                    return Error(2, "Unknown request " + (string?)global.Attribute("subint_code"));
            }
        }
        catch (Exception e)
        {
            return Error(1, "Bad request: " + e.Message);
        }
    }

    private static string Reply(params object?[] content) => Response(new XElement(Int + "result", content));

    private static string Error(int code, string details) =>
        Response(new XElement(Int + "error", new XElement(Int + "code", code), new XElement(Int + "details", details)));

    private static string Response(XElement content) =>
        new XElement(Int + "response", new XAttribute(XNamespace.Xmlns + "int", Int), new XAttribute(XNamespace.Xmlns + "t410vui", Vui), content)
            .ToString(SaveOptions.DisableFormatting);
}
