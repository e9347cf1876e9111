/*
 * Change kinds with German display names, numbered 0 to 4 in the order declared. Create is the
 * default value.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public enum ChangeAction
{
    [Display(Name = "Erstellt")]
    Create,

    [Display(Name = "Bearbeitet")]
    Edit,

    [Display(Name = "Hinzugefügt")]
    Add,

    [Display(Name = "Entfernt")]
    Remove,

    [Display(Name = "Gelöscht")]
    Delete
}
