/*
 * Tests the AppSettings reader and writer against one sample appsettings.json, which the
 * constructor rewrites before each test because xUnit makes a new instance per test. Get reads
 * colon-separated nested keys. Set must change only one value's text. SetKestrel must replace the
 * Kestrel section but keep the other keys and CRLF line ends.
 */
using Xunit;
using static WelviVel.Classes.UAppSettings;

namespace SyveTor.Tests;

public class UAppSettingsTests
{
    // The path AppSettings uses; off Windows it names a file "<folder>\..\appsettings.json" beside the working folder.
    static readonly string Json = Directory.GetCurrentDirectory() + @"\..\appsettings.json";
    /// <summary>
    /// Lines are joined with CRLF, and the text ends with one.
    /// </summary>
    static readonly string Sample = string.Join("\r\n", "{",
        "  \"ConnectionStrings\": {", "    \"DefaultConnection\": \"Server=db;Database=SyveTor;\"", "  },",
        "  \"Logging\": {", "    \"LogLevel\": {", "      \"Default\": \"Information\"", "    }", "  },",
        "  \"Kestrel\": {", "    \"EndPoints\": {", "      \"Http\": {", "        \"Url\": \"http://*:7000\"", "      }", "    }", "  },",
        "  \"Port\": 25,", "  \"AllowedHosts\": \"*\"", "}", "");

    public UAppSettingsTests() => File.WriteAllText(Json, Sample);

    [Theory]
    [InlineData("ConnectionStrings:DefaultConnection", "Server=db;Database=SyveTor;")]
    [InlineData("Kestrel:EndPoints:Http:Url", "http://*:7000")]
    [InlineData("Kestrel:EndPoints:Https:Url", null)]
    public void Get_reads_nested_keys(string key, string? expected) => Assert.Equal(expected, AppSettings.Get(key));

    /// <summary>
    /// Each row gives the text before and after the write. The Port row includes the key, so that
    /// the replace matches only that value and 587 is checked to stay an unquoted number.
    /// </summary>
    [Theory]
    [InlineData("Logging:LogLevel:Default", "Warning", "\"Information\"", "\"Warning\"")]
    [InlineData("ConnectionStrings:DefaultConnection", "Server=x;", "Server=db;Database=SyveTor;", "Server=x;")]
    [InlineData("AllowedHosts", "localhost", "\"*\"", "\"localhost\"")]
    [InlineData("Port", "587", "\"Port\": 25,", "\"Port\": 587,")]
    [InlineData("Logging:Missing", "x", "", "")]
    public void Set_rewrites_only_the_keys_value(string key, string value, string old, string now)
    {
        AppSettings.Set(key, value);
        // An empty old value means the file must equal the sample exactly, as it should for the
        // absent key Logging:Missing.
        Assert.Equal(old == "" ? Sample : Sample.Replace(old, now), File.ReadAllText(Json));
        if (old != "") Assert.Equal(value, AppSettings.Get(key));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SetKestrel_replaces_the_section(bool https)
    {
        AppSettings.SetKestrel(new KestrelDto { HttpPort = "8080", HttpsPort = "8443", UseHttps = https, CertificatePath = "web.pfx", CertificatePassword = "pw" });
        string text = File.ReadAllText(Json);
        Assert.DoesNotContain("7000", text);
        // Once every CRLF is removed, any LF still present would be a bare line end.
        Assert.DoesNotContain("\n", text.Replace("\r\n", ""));
        Assert.Equal("http://*:8080", AppSettings.Get("Kestrel:EndPoints:Http:Url"));
        Assert.Equal(https ? "https://*:8443" : null, AppSettings.Get("Kestrel:EndPoints:Https:Url"));
        Assert.Equal(https ? "web.pfx" : null, AppSettings.Get("Kestrel:Certificates:Default:Path"));
        Assert.Equal("*", AppSettings.Get("AllowedHosts"));
    }

    [Fact]
    public void SetKestrel_writes_a_windows_certificate_path_as_json()
    {
        AppSettings.SetKestrel(new KestrelDto { HttpPort = "8080", HttpsPort = "8443", UseHttps = true, CertificatePath = @"C:\certs\syvetor.pfx", CertificatePassword = @"pa\ss" });
        // Parsing as JSON checks that backslashes were escaped, and the values must read back as
        // the raw strings.
        var certificate = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Json))!["Kestrel"]!["Certificates"]!["Default"]!;
        Assert.Equal((@"C:\certs\syvetor.pfx", @"pa\ss"), ((string?)certificate["Path"], (string?)certificate["Password"]));
    }
}
