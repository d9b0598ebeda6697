using System;
using System.Collections.Generic;
using System.Linq;

using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    /// <summary>
    /// Non-generic view of a list response, so code without the element type can add, read and
    /// count items.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public abstract class ResultList {
        public abstract void AddData(System.Collections.IEnumerable data);

        public abstract IEnumerable<object> GetData();

        public ResultList(Metadata meta = null)
        {
            // This base constructor replaces a null meta with an empty Metadata.
            Meta = meta ?? new Metadata();
        }


        [System.Runtime.Serialization.DataMember(Name = "meta", EmitDefaultValue = false)]
        public Metadata Meta { get; set; }


        /// <summary>
        /// The base has no items to count. ResultList&lt;T&gt; counts Data.
        /// </summary>
        public virtual long GetCount() {
            return 0;
        }
    }

    [System.Runtime.Serialization.DataContract(Name = "ResultList")]
    public class ResultList<T> : ResultList, IResultList<T>, IMeta, IEquatable<ResultList<T>>, System.ComponentModel.DataAnnotations.IValidatableObject
    {


        /// <summary>
        /// Initializes a new instance of the <see cref="ResultList&lt;T&gt;" /> class.
        /// </summary>
        public ResultList() : base() {}

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultList&lt;T&gt;" /> class.
        /// </summary>
        /// <param name="data">data.</param>
        public ResultList(List<T> data = null, Metadata meta = null) : base()
        {
            Data = data;
            Meta = meta ?? new Metadata();
        }

        /// <summary>
        /// Gets or Sets Data
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "data", EmitDefaultValue = false)]
        public List<T> Data { get; set; }

        /// <summary>
        /// Data is created even when data is null, so afterwards it is never null. Cast&lt;T&gt;
        /// throws InvalidCastException for an element that is not a T.
        /// </summary>
        public override void AddData(System.Collections.IEnumerable data)
        {
            if (Data == null)
            {
                Data = new List<T>();
            }

            if (data != null)
            {
                this.Data.AddRange(data.Cast<T>());
            }
        }

        public override IEnumerable<object> GetData()
        {
            // Returns a copy, so changes by the caller do not reach Data. A null Data gives an
            // empty sequence.
            return (this.Data?.ToList<T>() ?? new List<T>()).Cast<object>();
        }

        public override long GetCount()
        {
            // Counts loaded items only, and returns 0 when Data is null. The count query reads its
            // total from Meta.Total instead.
            return this.Data?.LongCount() ?? 0;
        }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("class ResultList {\n");
            sb.Append("  Data: ").Append(Data).Append("\n");
            sb.Append("  Meta: ").Append(Meta).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            return Equals(input as ResultList<T>);
        }

        /// <summary>
        /// Returns true if ResultList<T> instances are equal
        /// </summary>
        /// <param name="input">Instance of ResultList<T> to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(ResultList<T> input)
        {
            if (input == null)
                return false;

            // Lists are equal when they are the same instance, or both non-null with equal
            // elements in order. A null list and an empty list differ. Meta uses Metadata's
            // Equals.
            return
                (
                    this.Data == input.Data ||
                    this.Data != null &&
                    input.Data != null &&
                    this.Data.SequenceEqual(input.Data)
                ) &&
                (
                    this.Meta == input.Meta ||
                    (this.Meta != null && this.Meta.Equals(input.Meta))
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // 41 when Data and Meta are null. Each non-null part folds in as hash * 59 + part
            // hash.
            var hashCode = 41;

            if (this.Data != null)
                hashCode = hashCode * 59 + this.Data.GetHashCode();

            if (this.Meta != null)
                hashCode = hashCode * 59 + this.Meta.GetHashCode();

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
