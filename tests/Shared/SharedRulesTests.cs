using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;
using SyveTor.Shared.Helpers;

namespace SyveTor.Tests.Shared;

public class SharedRulesTests
{
    /// <summary>
    /// Soundex keeps the first letter and codes the rest as three digits, so similar-sounding names
    /// share a code. Letters coded like the first one are dropped ("Pfister" P236). Short names are
    /// padded with zeros ("Lee" L000). An empty name stays empty.
    /// </summary>
    [Theory]
    [InlineData("Robert", "R163")]
    [InlineData("Rupert", "R163")]
    [InlineData("Ashcraft", "A261")]
    [InlineData("Tymczak", "T522")]
    [InlineData("Pfister", "P236")]
    [InlineData("Lee", "L000")]
    [InlineData("", "")]
    public void Soundex_codes_names_by_sound(string name, string code) => Assert.Equal(code, Soundex.Generate(name));

    [Theory]
    // 2024-01-01 is a Monday; 2026-01-01 a Thursday, so week 1 of 2026 starts in December 2025.
    [InlineData(2024, 1, "2024-01-01", "2024-01-07")]
    [InlineData(2024, 10, "2024-03-04", "2024-03-10")]
    [InlineData(2026, 1, "2025-12-29", "2026-01-04")]
    public void Week_ranges_start_on_monday_of_the_week_holding_new_year(int year, int week, string first, string last)
    {
        Assert.Equal(DateTime.Parse(first), DateTimeHelper.FirstDateOfWeek(year, week));
        Assert.Equal(DateTime.Parse(last), DateTimeHelper.LastDateOfWeek(year, week));
    }

    [Fact]
    public void Month_ranges_cover_the_whole_month()
    {
        // 2024 is a leap year, so February ends on the 29th.
        Assert.Equal(new DateTime(2024, 2, 1), DateTimeHelper.FirstDayOfMonth(new DateTime(2024, 2, 17)));
        Assert.Equal(new DateTime(2024, 2, 29), DateTimeHelper.LastDayOfMonth(new DateTime(2024, 2, 17)));
    }

    [Fact]
    public void Enum_display_names_come_from_their_attributes_and_ignored_values_are_hidden()
    {
        var values = EnumWrapper<FieldType>.GetValues();
        // Internal is hidden from the values offered for selection.
        Assert.DoesNotContain(values, v => v.Type == FieldType.Internal);
        Assert.Equal("Ja/Nein", values.Single(v => v.Type == FieldType.Checkbox).DisplayText);
        Assert.Equal("Nein", Answer.No.GetDisplayName());
        // Without a display attribute the member name is used.
        Assert.Equal(nameof(SyveTor.Shared.Results.ResultStatus.Warning), SyveTor.Shared.Results.ResultStatus.Warning.GetDisplayName());
    }
}
