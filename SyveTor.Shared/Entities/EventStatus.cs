/*
 * Lists the states of an appointment, each with a German display name and a German description.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities
{
    [PublicAPI]
    public enum EventStatus
    {
        /// <summary>
        /// Stored by position: Created is 0 and Completed is 3.
        /// </summary>
        [Display(Name = "Erstellt")]
        [Description("Der Termin wurde erstellt")]
        Created,

        [Display(Name = "Vorbereitet")]
		[Description("Der Termin ist vorbereitet")]
		Prepared,

        /// <summary>
        /// Cancelled takes the value 2 and sits before Completed, so numeric order does not follow
        /// the order in which these states happen.
        /// </summary>
        [Display(Name = "Abgesagt")]
        [Description("Der Termin ist abgesagt")]
        Cancelled,

        [Display(Name = "Erledigt")]
		[Description("Der Termin ist erledigt")]
		Completed,

        /// <summary>
        /// Postponed is declared last and takes the value 4; adding a member earlier would shift
        /// it.
        /// </summary>
        [Display(Name = "Verschoben")]
        [Description("Der Termin ist verschoben")]
        Postponed
    }
}
