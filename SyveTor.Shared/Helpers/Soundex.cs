using System.Text;

namespace SyveTor.Shared.Helpers;

/// <summary>
/// American Soundex: the first letter and three digits for the consonants that follow.
/// </summary>
public static class Soundex
{
    private const string Codes = "01230120022455012623010202";

    public static string Generate(string value)
    {
        var letters = value.ToUpperInvariant().Where(c => c is >= 'A' and <= 'Z').ToArray();
        if (letters.Length == 0)
            return string.Empty;

        var result = new StringBuilder().Append(letters[0]);
        var last = Codes[letters[0] - 'A'];
        foreach (var c in letters.Skip(1))
        {
            var code = Codes[c - 'A'];
            if (code != '0' && code != last)
                result.Append(code);
            // H and W don't separate equal codes; vowels do.
            if (c != 'H' && c != 'W')
                last = code;
            if (result.Length == 4)
                break;
        }

        return result.ToString().PadRight(4, '0');
    }
}
