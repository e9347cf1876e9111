/*
 * Holds a user's collection of persons, tied to the owning user by ApplicationUserId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyveTor.Shared.Entities
{
    public class AddressBook : Entity
    {
        /// <summary>
        /// The private setter lets outside code change the collection's contents but not replace
        /// it.
        /// </summary>
        public ICollection<Person>? Persons { get; private set; }

        public int ApplicationUserId { get; set; }
    }
}
