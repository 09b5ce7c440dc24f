/*
 * Types that Newtonsoft.Json binds the geocoder's JSON answer to: a results array, each result
 * listing address components that carry a long and a short name.
 */
using Newtonsoft.Json;

namespace FuelLibrary
{
    /// <summary>
    /// The geocoder's JSON answer.
    /// </summary>
    public class RootObject
    {
        [JsonProperty("results")]
        public Result[] Results { get; set; }
    }

    public class Result
    {
        [JsonProperty("address_components")]
        public AddressComponent[] AddressComponents { get; set; }
    }

    public class AddressComponent
    {
        [JsonProperty("long_name")]
        public string LongName { get; set; }

        [JsonProperty("short_name")]
        public string ShortName { get; set; }
    }
}
