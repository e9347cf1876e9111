/*
 * Drives the person and company pages through bUnit the way a user would: it types into filter
 * boxes, ticks row checkboxes, clicks toolbar buttons found by their title and confirms dialogs,
 * then checks either the rendered table or the database. Each test instance draws a random last
 * name into _name, and every person or company it makes carries it. Filtering a list by _name
 * therefore shows only that test's rows, even though all tests share one database. Find reads rows
 * back through a fresh context, so the checks see what was stored and not what a page holds in
 * memory.
 */
using FluentValidation.Results;
using AngleSharp.Dom;
using Bunit;
using DevExpress.Blazor;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Components;
using SyveTor.Components.Pages;
using SyveTor.Data;
using SyveTor.License;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;
using SyveTor.Tests.Web;

namespace SyveTor.Tests.Persons;

/// <summary>The persons and companies pages as the program joins them.</summary>
public class PersonPageTests : PageTest
{
    /// <summary>
    /// "P" plus the first ten hex digits of a new Guid, such as "P3f9a0c1b2d"; this is unique
    /// enough that a filter on it matches only rows this test made.
    /// </summary>
    private readonly string _name = "P" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Stores the person directly rather than through the form; CompanyId stays null when no
    /// company is given.
    /// </summary>
    private Person AddPerson(string first, bool blocked = false, Company? company = null) =>
        App.Add(new Person { FirstName = first, LastName = _name, IsBlocked = blocked, CompanyId = company?.Id });

    private static Person? Find(int id)
    {
        // A new context per call, so nothing cached by an earlier read or by a page's own context
        // is returned.
        using var ctx = TestApp.Shared.Db();
        // IgnoreQueryFilters lets a merged-away, soft-deleted person still be found, which the
        // merge test relies on; the result is null for an id with no row.
        return ctx.Persons.IgnoreQueryFilters().AsNoTracking().FirstOrDefault(p => p.Id == id);
    }

    /// <summary>The list page with its filter box set to text.</summary>
    private IRenderedComponent<ListPersonPage> List(string text)
    {
        var page = Render<ListPersonPage>();
        // Changing the filter box input makes the list filter; the page is returned without
        // waiting, so callers wait with WaitForAssertion.
        page.FindComponent<PersonFilterBox>().Find("input").Change(text);
        return page;
    }

    /// <summary>
    /// Single throws unless exactly one row contains the first name, so this doubles as an
    /// assertion; inside WaitForAssertion it retries until the row has rendered.
    /// </summary>
    private static IElement Row(IRenderedComponent<ListPersonPage> page, string first) =>
        page.FindAll("tbody tr").Single(r => r.TextContent.Contains(first));

    /// <summary>
    /// Find throws if no button has this title.
    /// </summary>
    private static void Click(IRenderedComponent<ListPersonPage> page, string title) =>
        page.Find($"button[title='{title}']").Click();

    [Fact]
    public void Person_created_through_the_form_with_a_chosen_company_is_in_the_list()
    {
        // Created first so that the company search dialog can find it by _name.
        App.Add(new Company { Name = _name + " KG" });
        var form = Render<EditPersonPage>();
        form.WaitForElements("input");
        // The test relies on the form's input order: index 1 takes the first name and index 2 the
        // last name.
        var inputs = form.FindAll("form input.form-control");
        inputs[1].Change("Anna");
        inputs[2].Change(_name);
        // The company is set only through this search dialog: filter by _name, wait until exactly
        // one row shows and pick it, then confirm with "Übernehmen".
        form.Find("button[title='Firma suchen']").Click();
        form.Find("dialog input.form-control").Change(_name);
        form.WaitForAssertion(() => form.FindAll("dialog tbody tr").Single().Click());
        form.FindAll("dialog button").Single(b => b.TextContent.Trim() == "Übernehmen").Click();
        form.Find("form").Submit();

        var page = List(_name);
        // The company name in Anna's row shows that the form stored the chosen company.
        page.WaitForAssertion(() => Assert.Contains(_name + " KG", Row(page, "Anna").TextContent));
    }

    [Fact]
    public void Empty_last_name_is_refused_by_the_form()
    {
        var form = Render<EditPersonPage>();
        form.WaitForElements("input");
        // Only the first name is filled, so the last name stays empty.
        form.FindAll("form input.form-control")[1].Change(_name);
        form.Find("form").Submit();

        // The validation message is rendered, and because _name is unique, the absence of a person
        // with that first name shows that nothing was saved.
        Assert.Contains("Der Nachname darf nicht leer sein.", form.Markup);
        using var ctx = App.Db();
        Assert.False(ctx.Persons.Any(p => p.FirstName == _name));
    }

    [Fact]
    public void Filter_box_filters_the_list()
    {
        AddPerson("Berta");
        var page = List(_name);
        // Waiting for the row first ensures that its later absence comes from the filter and not
        // from a list that has not loaded yet.
        page.WaitForAssertion(() => Row(page, "Berta"));
        // _name + "x" matches none of this test's persons.
        page.FindComponent<PersonFilterBox>().Find("input").Change(_name + "x");
        page.WaitForAssertion(() => Assert.DoesNotContain("Berta", page.Find("tbody").TextContent));
    }

    [Fact]
    public void Person_is_blocked_and_unblocked_with_a_reason()
    {
        var person = AddPerson("Carl");
        var page = List(_name);
        // Two rounds on the same page with the same button: the first round is expected to block
        // and the second to unblock, each with its own reason.
        foreach (var (reason, blocked) in new[] { ("Hausverbot", true), ("Aufgehoben", false) })
        {
            // Retried until Row finds Carl's row, then its checkbox is ticked.
            page.WaitForAssertion(() => Row(page, "Carl").QuerySelector("input[type=checkbox]")!.Change(true));
            Click(page, "Sperren");
            page.Find("dialog textarea").Input(reason);
            page.FindAll("dialog button").Single(b => b.TextContent.Trim() == "Ok").Click();
            // Checked in the database through Find, not in the markup.
            page.WaitForAssertion(() => Assert.Equal(blocked, Find(person.Id)!.IsBlocked));
        }
    }

    [Fact]
    public async Task Block_tab_shows_the_reason_given_when_blocking()
    {
        var person = AddPerson("Jana");
        // Blocked through the service, so only the detail page's display of the reason is under
        // test.
        await App.Get<BlockService>().BlockPersonAsync(person.Id, "Hausverbot " + _name, "admin");
        var page = Render<DetailPersonPage>(p => p.Add(x => x.Id, person.Id));
        // Retried until the "Sperre" tab exists, then it is clicked.
        page.WaitForAssertion(() => page.FindAll("[role=tab]").Single(t => t.TextContent.Trim() == "Sperre").Click());
        // The reason is read from the value attribute of the textarea in the tab pane.
        page.WaitForAssertion(() => Assert.Equal("Hausverbot " + _name, page.Find(".tab-pane textarea").GetAttribute("value")));
    }

    [Fact]
    public void Two_persons_are_merged_into_the_chosen_one()
    {
        var target = AddPerson("Dora");
        var source = AddPerson("Emil", blocked: true);
        var page = List(_name);
        // Both rows of this test must be listed before both checkboxes are ticked by index.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        for (var i = 0; i < 2; i++)
            page.FindAll("tbody tr")[i].QuerySelector("input[type=checkbox]")!.Change(true);
        Click(page, "Zusammenführen");
        // In the merge dialog, the label containing "Dora" picks her as the person that stays.
        page.FindAll("dialog label").Single(l => l.TextContent.Contains("Dora")).QuerySelector("input")!.Change(true);
        page.FindAll("dialog button").Single(b => b.TextContent.Trim() == "Ok").Click();

        // One row is left and it is Dora's; she took over Emil's block although she was added
        // unblocked.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        Assert.Contains("Dora", page.Find("tbody").TextContent);
        Assert.True(Find(target.Id)!.IsBlocked);
        // The source either has no row or is soft-deleted; Find sees both cases because it ignores
        // query filters.
        Assert.True(Find(source.Id) is null or { IsDeleted: true });
    }

    [Fact]
    public void Two_line_csv_is_imported()
    {
        // Turns on the ImportExport module before the list that offers the import is rendered.
        App.Get<LicenseStateProvider>().License.AddModule(ApplicationModule.ImportExport);
        Directory.CreateDirectory(DocumentService.UploadsDir);
        var file = _name + ".csv";
        // The file is written where the upload would leave it: a header and two persons with _name
        // as last name, where only Gustav has a company, "<_name> GmbH", and the reference and
        // email columns are empty.
        File.WriteAllText(Path.Combine(DocumentService.UploadsDir, file),
            $"ExternalPersonRef;FirstName;LastName;CompanyName;EmailAddress\n;Frida;{_name};;\n;Gustav;{_name};{_name} GmbH;\n");
        Services.AddScoped<FileDownloadService>(); // takes the test's JS runtime
        var page = List(_name);
        Click(page, "Stammdaten importieren");
        var upload = page.FindComponent<DxUpload>();
        // No real upload happens, so DxUpload's FileUploaded event is raised directly with the
        // file name, on the renderer's dispatcher through InvokeAsync.
        upload.InvokeAsync(() => upload.Instance.FileUploaded.InvokeAsync(new FileUploadEventArgs(new UploadFileInfo(file, 1))));

        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        // The company was created from the CompanyName column.
        Assert.Contains(_name + " GmbH", page.Find("tbody").TextContent);

        Click(page, "Stammdaten importieren");
        // The button whose text contains "Beispiel" is expected to hand "import.csv" to the JS
        // function saveAsFile, which Loose JSInterop records without running it.
        page.FindAll("dialog button").Single(b => b.TextContent.Contains("Beispiel")).Click();
        Assert.Contains(JSInterop.Invocations, i => i.Identifier == "saveAsFile" && Equals(i.Arguments[0], "import.csv"));
    }

    [Fact]
    public void Company_is_edited_and_shows_its_employees()
    {
        var company = App.Add(new Company { Name = _name });
        AddPerson("Hanna", company: company);
        var form = Render<EditCompanyPage>(p => p.Add(x => x.Id, company.Id));
        form.WaitForElements("form input.form-control");
        // The first input is the company name, renamed to "<_name> AG".
        form.FindAll("form input.form-control")[0].Change(_name + " AG");
        form.Find("form").Submit();

        var detail = Render<DetailCompanyPage>(p => p.Add(x => x.Id, company.Id));
        detail.WaitForAssertion(() => Assert.Contains(_name + " AG", detail.Markup));
        detail.WaitForAssertion(() => Assert.Contains("Hanna", detail.FindComponent<EmployeeList>().Markup));
        // int.MaxValue is used as an id with no row, so the page shows its load error.
        var unknown = Render<DetailCompanyPage>(p => p.Add(x => x.Id, int.MaxValue));
        unknown.WaitForAssertion(() => Assert.Contains("nicht laden!", unknown.Markup));

        var list = Render<CompanyListPage>();
        // "<_name> A" is a prefix of the new name, so the renamed company matches.
        list.FindComponent<CompanyFilterBox>().Find("input").Change(_name + " A");
        list.WaitForAssertion(() => Assert.Contains(_name + " AG", list.Find("tbody").TextContent));
    }

    [Fact]
    public void Person_details_show_the_view_and_make_the_bookings_pdf()
    {
        var person = AddPerson("Ida");
        var page = Render<DetailPersonPage>(p => p.Add(x => x.Id, person.Id));
        page.WaitForAssertion(() => Assert.Contains("Ida", page.FindComponent<PersonDetailsView>().Markup));
        page.FindAll("button").First(b => b.TextContent.Contains("Buchungsliste")).Click();
        // Submitting the bookings-list dialog is expected to produce a PDF that is announced by a
        // JS "open" call.
        page.Find("dialog form").Submit();

        page.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "open"));
        // Only the file name of the call's first argument is kept and looked up in ServerTempPath;
        // for example, "/tmp/x.pdf" becomes "x.pdf".
        var pdf = Path.Combine(AppHelpers.ServerTempPath, Path.GetFileName((string)JSInterop.Invocations.First(i => i.Identifier == "open").Arguments[0]!));
        // "%PDF" is the header every PDF file starts with.
        Assert.StartsWith("%PDF", File.ReadAllText(pdf));

        // Navigating to another person on the same page shows that person.
        var other = AddPerson("Jonas");
        // Re-renders the same component with a new Id parameter instead of creating a new page.
        page.Render(p => p.Add(x => x.Id, other.Id));
        page.WaitForAssertion(() => Assert.Contains("Jonas", page.FindComponent<PersonDetailsView>().Markup));
    }

    [Fact]
    public void New_person_form_is_offered_only_while_the_licence_has_places()
    {
        var license = App.Get<LicenseStateProvider>();
        try
        {
            // A quota equal to the persons already used leaves no place, so the form is not
            // rendered.
            license.SetLicense(new AppLicense { QuantityPersons = App.Get<LicenseService>().GetUsedPersons() }, new ValidationResult());
            Assert.Empty(Render<EditPersonPage>().FindAll("form"));
            // One place more, and the form is rendered.
            license.SetLicense(new AppLicense { QuantityPersons = App.Get<LicenseService>().GetUsedPersons() + 1 }, new ValidationResult());
            Assert.NotEmpty(Render<EditPersonPage>().FindAll("form"));
        }
        finally
        {
            // Runs even when an assertion fails, so later tests see the shared licence again.
            App.SetLicense();
        }
    }
}
