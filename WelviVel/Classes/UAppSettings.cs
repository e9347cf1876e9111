/*
 * Reads and rewrites an appsettings.json one directory above the working directory. Get builds a
 * fresh configuration for every call and returns one value, so it sees edits written by Set and
 * SetKestrel. Those two methods edit the file as text line by line rather than parsing JSON. Each
 * keeps a stack of the keys enclosing the current line, using IsHeaderLine, IsValueLine,
 * IsCloseLine and IgnoreLine. Each writes the whole file back joined with CRLF.
 */
using Microsoft.Extensions.Configuration;

namespace WelviVel.Classes
{
    internal class UAppSettings
    {
        /// <summary>
        /// Falls back on any text int.TryParse rejects; for example "42" gives 42, while "abc" or
        /// null gives the default.
        /// </summary>
        public static int StrToIntDef(string s, int @default)
        {
            if (int.TryParse(s, out int n))
                return n;
            else
                return @default;
        }

        /// <summary>
        /// Ports are strings inserted verbatim into URLs by AddKestrelStrings; the certificate
        /// fields are read only when UseHttps is true.
        /// </summary>
        public class KestrelDto
        {
            public string HttpPort { get; set; }
            public string HttpsPort { get; set; }
            public bool UseHttps { get; set; }
            public string CertificatePath { get; set; }
            public string CertificatePassword { get; set;}
        }
        public class AppSettings
        {
            /// <summary>
            /// Holds the last object built by Get; each call replaces it.
            /// </summary>
            private static AppSettings _appSettings;
            static readonly string PATH_APPSETTINGS_JSON = Directory.GetCurrentDirectory() + @"\..\appsettings.json";
            public string appSettingValue { get; set; }
            /// <summary>
            /// Key uses the configuration ':' path syntax, such as "Kestrel:EndPoints:Http:Url";
            /// gives null when no value exists.
            /// </summary>
            public static string Get(string key)
            {
                _appSettings = GetCurrentSettings(key);

                return _appSettings.appSettingValue;
            }
            /// <summary>
            /// Writes only when a "Kestrel" key is found. Lines outside it are copied unchanged and
            /// the whole section is regenerated from data.
            /// </summary>
            public static void SetKestrel( KestrelDto data)
            {
                List<string> headerLevel = new List<string>();           

                string textJson = File.ReadAllText(PATH_APPSETTINGS_JSON);                

                string destJson = "";
                bool AddKestrel = false;
               
                // Lines are split on CRLF only, so the file is assumed to use Windows line
                // endings.
                foreach (var line in textJson.Split(new[] { "\r\n" }, StringSplitOptions.None))                 
                {
                    bool isValueLine = false;

                    if (!IgnoreLine(line))
                    {
                        if (IsHeaderLine(line))
                        {
                            var items = line.Split('"');
                            if (items.Count() > 0)
                            {
                                // The trimmed line starts with a quote, so items[0] is the
                                // indentation and items[1] is the key name.
                                headerLevel.Add(items[1]);
                            }                            

                            isValueLine = IsValueLine(line);
                        }
                        else if(IsCloseLine(line) && headerLevel.Count > 0)
                        {
                            headerLevel.Remove(headerLevel[headerLevel.Count - 1]);
                        }
                    }

                    // Keys are joined without separators, so the stack [Kestrel, EndPoints] gives
                    // "KestrelEndPoints".
                    string header = string.Join("", headerLevel);

                    // The flag stops a second insertion when a nested close brings the path back
                    // to plain "Kestrel".
                    if (header == "Kestrel" && !AddKestrel)
                    {
                        AddKestrel = true;                        

                        // The original Kestrel closing brace is not dropped, because it pops the
                        // stack before this test. The generated block omits that brace and the
                        // closing line supplies it, keeping any trailing comma.
                        destJson += "\r\n" + AddKestrelStrings(data);                        
                    }
                    else if (!header.StartsWith("Kestrel"))
                    {                        
                        if (destJson != "")
                            destJson += "\r\n";

                        destJson += line;
                    }                    

                    // A key with a scalar value is popped after its own line, so only object keys
                    // stay on the stack for the lines below them.
                    if (isValueLine && headerLevel.Count > 0)
                        headerLevel.Remove(headerLevel[headerLevel.Count - 1]);
                }

                File.WriteAllText(PATH_APPSETTINGS_JSON, destJson);
            }
            /// <summary>
            /// Matches against the stacked key names joined without separators.
            /// "Logging:LogLevel:Default" becomes "LoggingLogLevelDefault" and matches on the
            /// Default line.
            /// </summary>
            public static void Set(string key, string value)
            {
                // Remove section symbol (':')
                string _key = key.Replace(":", "");

                List<string> headerLevel = new List<string>();

                string textJson = File.ReadAllText(PATH_APPSETTINGS_JSON);

                string destJson = "";
                foreach (var line in textJson.Split(new[] { "\r\n" }, StringSplitOptions.None))
                {
                    bool isValueLine = false;

                    if (!IgnoreLine(line))
                    {
                        if (IsHeaderLine(line))
                        {
                            var items = line.Split('"');
                            if (items.Count() > 0)
                            {
                                headerLevel.Add(items[1]);
                            }

                            isValueLine = IsValueLine(line);
                        }
                        else if (IsCloseLine(line) && headerLevel.Count > 0)
                        {
                            headerLevel.Remove(headerLevel[headerLevel.Count - 1]);
                        }
                    }

                    if (destJson != "")
                        destJson += "\r\n";

                    // Only the line where the full key path is on the stack is rewritten; every
                    // other line, ignored ones included, is copied as is.
                    if (string.Join("", headerLevel) == _key)
                    {
                        destJson += ReplaceValue(line, value);
                    }
                    else
                    {
                        destJson += line;
                    }

                    if (isValueLine && headerLevel.Count > 0)
                        headerLevel.Remove(headerLevel[headerLevel.Count - 1]);
                }

                File.WriteAllText(PATH_APPSETTINGS_JSON, destJson);
            }

            private static string AddKestrelStrings(KestrelDto data)
            {
                // Indentation assumes Kestrel is a top-level key with two-space indents.
                string ret = $"  \"Kestrel\": {{\r\n";
                ret +=  $"    \"EndPoints\": {{\r\n";
                ret +=  $"      \"Http\": {{\r\n";
                ret += $"        \"Url\": \"{BuildKestrelUrl(false, data.HttpPort)}\"\r\n";

                // The text ends without a newline or the Kestrel closing brace; the original
                // closing line that follows completes it.
                if (!data.UseHttps)
                {
                    ret += $"      }}\r\n";
                    ret += $"    }}";
                }
                else
                {
                    ret += $"      }},\r\n";
                    ret += $"      \"Https\": {{\r\n";
                    ret += $"        \"Url\": \"{BuildKestrelUrl(true, data.HttpsPort)}\"\r\n";
                    ret += $"      }}\r\n";
                    ret += $"    }},\r\n";
                    ret += $"    \"HttpsDefaultCert\": {{\r\n";
                    ret += $"      \"Url\": \"{BuildKestrelUrl(true, data.HttpsPort)}\"\r\n";
                    ret += $"    }},\r\n";
                    ret += $"    \"Certificates\": {{\r\n";
                    ret += $"      \"Default\": {{\r\n";
                    // Backslashes and quotes are escaped so that a Windows path or password stays
                    // a valid JSON string.
                    ret += $"        \"Path\": \"{data.CertificatePath.Replace(@"\",@"\\").Replace("\"", "\\\"")}\",\r\n";
                    ret += $"        \"Password\": \"{data.CertificatePassword.Replace(@"\",@"\\").Replace("\"", "\\\"")}\"\r\n";
                    ret += $"      }}\r\n";
                    ret += $"    }}";
                }

                return ret;
            }
            private static string BuildKestrelUrl(bool isHttps, string port)
            {
                return $"http{(isHttps ? "s" : "" )}://*:{port}";
            }

            /// <summary>
            /// A line ending in a comma or a quote holds a key with its value. A line ending in "{"
            /// opens an object instead.
            /// </summary>
            private static bool IsValueLine(string line)
            {
                return line.EndsWith(",") || line.EndsWith("\"");
            }

            private static string ReplaceValue(string line, string value)
            {
                // The value is the next-to-last quote-delimited piece: in `"Key": "old",` the
                // pieces end with "old" and ",", so "old" is replaced. An unquoted value (number,
                // boolean) is the last piece, after the colon, and stays unquoted.
                string[] items = line.Split('"');

                // A line with no quote splits into one piece and is returned unchanged.
                if (items.Count() > 3)
                {
                    items[items.Count() - 2] = value;
                }
                else if (items.Count() > 1)
                {
                    items[items.Count() - 1] = ": " + value + (line.EndsWith(",") ? "," : "");
                }

                return string.Join("\"", items);
            }
                        
            private static bool IsHeaderLine(string line)
            {
                // Only spaces are trimmed, so tab-indented lines are not recognised.
                string s = line.TrimStart(' ');

                if (s.Length > 1 && s.StartsWith("\""))
                    return true;

                return false;
            }

            private static bool IsCloseLine(string line)
            {
                string s = line.TrimStart(' ');

                // Also matches "}," closing an object that is followed by more keys.
                if (s.Length > 0 && s.StartsWith("}"))
                    return true;

                return false;
            }

            private static bool IgnoreLine(string line)
            {
                string s = line.TrimStart(' ');

                // Matching comment lines are left out of key tracking but are still written back.
                if (s.Length > 2 && s.StartsWith("//"))
                    return true;

                return false;
            }

            public AppSettings(IConfiguration config, string key)
            {
                appSettingValue = config.GetValue<string>(key);
            }

            public static AppSettings GetCurrentSettings(string key)
            {
                // Because the file is not optional, a missing file makes Build throw. Environment
                // variables added after it override values from the file.
                IConfiguration config = new ConfigurationBuilder()
                                        .SetBasePath(Directory.GetCurrentDirectory())
                                        .AddJsonFile(PATH_APPSETTINGS_JSON, optional: false, reloadOnChange: true)
                                        .AddEnvironmentVariables()                                        
                                        .Build();

                return new AppSettings(config, key);
            }
        }
    }
}
