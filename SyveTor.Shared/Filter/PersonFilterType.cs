using System.ComponentModel.DataAnnotations;
using Person=SyveTor.Shared.Entities.Person;

namespace SyveTor.Shared.Filter;

/// <summary>
/// Specifies the searchable fields in Person
/// </summary>
[Flags]
public enum PersonFilterType
{
    /// <summary>
    /// Apply the text filter on <see cref="Person.FirstName"/>
    /// </summary>
    [Display(Name="Vorname")]
    FirstName = 1,
    
    /// <summary>
    /// Apply the text filter on <see cref="Person.LastName"/>
    /// </summary>
    [Display(Name="Nachname")]
    LastName = 2,
    
    /// <summary>
    /// Apply the text filter on the company of the employment
    /// </summary>
    [Display(Name="Firma")]
    Company = 4,
    
    /// <summary>
    /// Apply the text filter on <see cref="Person.Email"/>
    /// </summary>
    [Display(Name="E-Mail")]
    Email = 8
}
