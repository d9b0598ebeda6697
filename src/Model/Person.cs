/*
 * Person is the record read from the persons resource. PersonWrite carries what a create or update
 * sends, and has no Uid or PersonID, so neither can be set through it.
 */
using System;
using Newtonsoft.Json;

namespace BrivaTix.Core.Api.Client.Model
{
    public class Person
    {
        public Guid Uid { get; set; }
        public int PersonID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
        public DateTime? DeceasedDate { get; set; }
        public Gender Gender { get; set; }
        public MaritalStatus MaritalStatus { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>
    /// Only the fields that are set are sent, so an update changes just those.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class PersonWrite
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
        public DateTime? DeceasedDate { get; set; }
        /// <summary>
        /// Nullable here but not in Person, so an unset value is omitted rather than sent as the
        /// enum's default.
        /// </summary>
        public Gender? Gender { get; set; }
        public MaritalStatus? MaritalStatus { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }
}
