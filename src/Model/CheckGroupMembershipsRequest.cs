using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [DataContract(Name = "CheckGroupMembershipsRequest")]
    public partial class CheckGroupMembershipsRequest : IEquatable<CheckGroupMembershipsRequest>, IValidatableObject
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckGroupMembershipsRequest" /> class.
        /// </summary>
        /// <param name="groupUids">groupUids.</param>
        public CheckGroupMembershipsRequest(List<Guid> groupUids = default(List<Guid>))
        {
            // The list is stored as given, so later changes to the caller's list show up here. A
            // null or omitted argument leaves GroupUids null.
            GroupUids = groupUids;
        }

        /// <summary>
        /// Gets or Sets GroupUids
        /// </summary>
        [DataMember(Name = "groupUids", EmitDefaultValue = false)]
        public List<Guid> GroupUids { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class CheckGroupMembershipsRequest {\n");
            // The Guids are listed, comma-separated; a null list leaves the value empty.
            sb.Append("  GroupUids: ").Append(GroupUids == null ? null : string.Join(", ", GroupUids)).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            return this.Equals(input as CheckGroupMembershipsRequest);
        }

        /// <summary>
        /// Returns true if CheckGroupMembershipsRequest instances are equal
        /// </summary>
        /// <param name="input">Instance of CheckGroupMembershipsRequest to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(CheckGroupMembershipsRequest input)
        {
            if (input == null)
                return false;

            // Two null lists count as equal. A null list never equals a non-null one.
            // SequenceEqual depends on order, so the same Guids in a different order are not
            // equal.
            return
                (
                    this.GroupUids == input.GroupUids ||
                    (this.GroupUids != null &&
                    input.GroupUids != null &&
                    this.GroupUids.SequenceEqual(input.GroupUids))
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // With a null list the hash is always 41. Otherwise each Guid in order folds in as
                // hash * 59 + its hash, wrapping on overflow, so lists that Equals finds equal hash
                // alike.
                int hashCode = 41;
                if (this.GroupUids != null)
                    hashCode = this.GroupUids.Aggregate(hashCode * 59, (hash, uid) => hash * 59 + uid.GetHashCode());

                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // No rules are checked, so every instance passes validation, including one with a null
            // list.
            yield break;
        }
    }
}
