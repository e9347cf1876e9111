#nullable enable

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;
using Microsoft.AspNetCore.Identity;
using SyveTor.Shared;

namespace SyveTor.Shared.Entities;

    public class ApplicationUser : IdentityUser<int>
    {
        /// <summary>
        /// The location where the user is currently assigned to.
        /// </summary>
        [NotMapped]
        [ForeignKey(nameof(CurrentLocationId))]
        public Location? CurrentLocation { get; set; }

        /// <summary>
        /// The location id.
        /// </summary>
        public int? CurrentLocationId { get; set; }

        /// <summary>
		/// The user's real name.
		/// </summary>
        [MaxLength(128)]
        public string? Name { get; set; }

        /// <summary>
        /// The printer's id where the user prints to by default
        /// </summary>
        public int? DefaultPrinterId { get; set; }

        /// <summary>
        /// Marked NotMapped; only DefaultPrinterId is stored.
        /// </summary>
        [NotMapped]
        [ForeignKey(nameof(DefaultPrinterId))]
        public Printer? DefaultPrinter { get; set; }

        /// <summary>
        /// Locations the user may work at; this is a separate list from CurrentLocation.
        /// </summary>
        public ICollection<Location> AssignedLocations { get; set; } = [];
    }
