using System;
using Newtonsoft.Json;

namespace BrivaTix.Core.Api.Client.Model
{
    public class Country
    {
        public Guid Uid { get; set; }
        public string Iso2Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Only the fields that are set are sent, so an update changes just those.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class CountryWrite
    {
        public string Iso2Code { get; set; }
        public string Name { get; set; }
    }
}
