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
    [DataContract(Name = "Wrapped-CheckGroupMembershipsResponse")]
    public partial class WrappedCheckGroupMembershipsResponse : IEquatable<WrappedCheckGroupMembershipsResponse>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WrappedCheckGroupMembershipsResponse" /> class.
        /// </summary>
        [JsonConstructorAttribute]
        protected WrappedCheckGroupMembershipsResponse() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="WrappedCheckGroupMembershipsResponse" /> class.
        /// </summary>
        /// <param name="data">data (required).</param>
        public WrappedCheckGroupMembershipsResponse(CheckGroupMembershipsResponse data = default(CheckGroupMembershipsResponse))
        {
            // to ensure "data" is required (not null)
            if (data == null)
            {
                // Only this constructor rejects null. The protected constructor used by JSON
                // deserialization and the public Data setter both skip this check, so Data can
                // still end up null.
                throw new ArgumentNullException("data is a required property for WrappedCheckGroupMembershipsResponse and cannot be null");
            }
            else
            {
                // The response is stored by reference, not copied, so later changes to it show up
                // through Data.
                Data = data;
            }
        }

        /// <summary>
        /// Gets or Sets Data
        /// </summary>
        [DataMember(Name = "data", IsRequired = true, EmitDefaultValue = false)]
        public CheckGroupMembershipsResponse Data { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class WrappedCheckGroupMembershipsResponse {\n");
            // Append(object) calls the response's ToString, which expands into its own multi-line
            // block inside this one.
            sb.Append("  Data: ").Append(Data).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // EmitDefaultValue = false leaves "data" out of the output when it is null, even
            // though it is marked as required.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            return this.Equals(input as WrappedCheckGroupMembershipsResponse);
        }

        /// <summary>
        /// Returns true if WrappedCheckGroupMembershipsResponse instances are equal
        /// </summary>
        /// <param name="input">Instance of WrappedCheckGroupMembershipsResponse to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(WrappedCheckGroupMembershipsResponse input)
        {
            if (input == null)
                return false;

            // Two null Data values count as equal. If only the other side is null, the response's
            // Equals returns false. The comparison then goes down to the order-sensitive GroupUids
            // check.
            return
                (
                    this.Data == input.Data ||
                    (this.Data != null &&
                    this.Data.Equals(input.Data))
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
                // With null Data the hash is always 41. Otherwise it is 41 * 59 plus the
                // response's hash, wrapping on overflow.
                int hashCode = 41;
                if (this.Data != null)
                    hashCode = hashCode * 59 + this.Data.GetHashCode();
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
            // No rules are checked, so an instance with null Data still passes validation.
            yield break;
        }
    }

}
