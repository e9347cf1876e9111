using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Filter;

/// <summary>
/// Specifies the searchable fields in Company
/// </summary>
[Flags]
public enum CompanyFilterType
{
    /// <summary>
    /// Name
    /// </summary>
    [Display(Name="Name")]
    Name = 1,
    
    /// <summary>
    /// The main address
    /// </summary>
    [Display(Name="Adresse")]
    Address = 2,
    
    /// <summary>
    /// The zip code of the main address
    /// </summary>
    [Display(Name="PLZ")]
    ZipCode = 4,
    
    /// <summary>
    /// The city of the main address
    /// </summary>
    [Display(Name="Stadt")]
    City = 8
}
