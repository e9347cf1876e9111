namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// One row of the person CSV import. The CSV header names these properties, in this order, so all
/// must be settable strings; Mapster maps them by name onto the person and, with the Company
/// prefix, onto the company.
/// </summary>
public class ImportPersonDto
{
    public string? ExternalPersonRef { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? EmailAddress { get; set; }
    public string? CountryIso { get; set; }
    public string? CompanyName { get; set; }
    public string? CompanyAddress { get; set; }
    public string? CompanyZipCode { get; set; }
    public string? CompanyCity { get; set; }
    public string? CompanyCountryIso { get; set; }
}
