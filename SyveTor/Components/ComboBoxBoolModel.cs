/*
 * Fixed tri-state data source for a yes/no combo box: "-" maps to null, "Ja" to true and "Nein" to
 * false.
 */
namespace SyveTor.Components;

public class ComboBoxBoolModel
{
    public string Text { get; }
    public bool? Value { get; }

    /// <summary>
    /// The constructor is private, so only the three static instances exist, and every enumeration
    /// yields the same objects.
    /// </summary>
    private ComboBoxBoolModel(string text, bool? value)
    {
        Text = text;
        Value = value;
    }

    private static readonly ComboBoxBoolModel NullValue = new("-", null);
    private static readonly ComboBoxBoolModel YesValue = new("Ja", true);
    private static readonly ComboBoxBoolModel NoValue = new("Nein", false);

    public static IEnumerable<ComboBoxBoolModel> DataSource
    {
        get
        {
            yield return NullValue;
            yield return YesValue;
            yield return NoValue;
        }
    }
}
