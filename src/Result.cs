using System;
using System.Collections.Generic;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public abstract class Result
    {
        public abstract object GetData();
    }

    /// <summary>
    /// Json.NET honours the DataContract attributes, so Data is written as "data" and left out when
    /// it equals default(T).
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name = "Result")]
    public class Result<T> : Result, IResult<T>, IEquatable<Result<T>>, System.ComponentModel.DataAnnotations.IValidatableObject
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="Result&lt;T&gt;" /> class.
        /// </summary>
        public Result()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Result&lt;T&gt;" /> class.
        /// </summary>
        /// <param name="data">data.</param>
        public Result(T data = default(T))
        {
            Data = data;
        }

        /// <summary>
        /// Returns raw data stored in the result type
        /// </summary>
        /// <returns></returns>
        public override object GetData()
        {
            // Returns Data boxed, for callers that do not know T.
            return this.Data;
        }

        /// <summary>
        /// Gets or Sets Data
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "data", EmitDefaultValue = false)]
        public T Data { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("class Result {\n");
            // Appends Data's ToString(). A null Data leaves the value empty.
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
            // Uses Json.NET defaults, not the client's camel-case or enum settings.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            return Equals(input as Result<T>);
        }

        /// <summary>
        /// Returns true if Result instances are equal
        /// </summary>
        /// <param name="input">Instance of Result to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(Result<T> input)
        {
            if (input == null)
                return false;

            // Data is compared with T's own Equals, which is reference equality unless T overrides
            // it. Two null Data values are equal.
            return
                (
                    (this.Data == null && input.Data == null) ||
                    (this.Data != null && this.Data.Equals(input.Data))
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Matches Equals: 41 when Data is null, otherwise 41 * 59 + Data's hash.
            var hashCode = 41;

            if (this.Data != null)
                hashCode = hashCode * 59 + this.Data.GetHashCode();

            return hashCode;
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        public IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
        {
            // No rules, so validation always succeeds.
            yield break;
        }
    }
}
