/*
 * Connection settings for a client: the absolute base address, the default scope string, and an
 * object serialized into every GET's options parameter. Mutate applies a change to a copy and
 * returns it, leaving this instance as it was.
 */
using BrivaTix.Core.Api.Client.Model;
using System;

namespace BrivaTix.Core.Api.Client
{
    public class HttpApiClientOptions
    {
        public object QueryOptions { get; set; }

        public string ApiBasePath { get; set; } = "";

        public string DefaultScope { get; set; } = "";


        internal HttpApiClientOptions Mutate(Action<HttpApiClientOptions> modifier)
        {
            var instance = this.Clone();
            modifier.Invoke(instance);
            return instance;
        }

        /// <summary>
        /// The copy is shallow: QueryOptions refers to the same object in both instances.
        /// </summary>
        internal HttpApiClientOptions Clone()
        {
            return new HttpApiClientOptions
            {
                ApiBasePath = this.ApiBasePath,
                DefaultScope = this.DefaultScope,
                QueryOptions = this.QueryOptions,
            };
        }
    }
}
