/*
 * Fetches the device position and fuel prices from three web sources into shared static fields,
 * and offers helpers that read those fields. GetPosition and the three price loaders are async
 * void, so callers cannot await them: each field stays null until its loader finishes, and any
 * failure is swallowed and leaves the field unchanged. GetLocation reads position,
 * GetNearestDistance reads position and hppetrolprices, and GetHpKey and GetBpKey read the price
 * lists, so they should run only after those loaders have filled the fields. LoadSettings writes
 * default app settings separately.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Windows.Devices.Geolocation;
using Windows.Storage;
using Windows.Web.Http;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System.IO.Compression;


namespace FuelLibrary  
{
    public class DatabaseHelper
    {
        /// <summary>
        /// Set only by GetPosition; GetPositionAsync returns its result without storing it here.
        /// </summary>
        public static Geoposition position = null;
        public static Address address = null;
        public static markers hppetrolprices = null;
        public static List<BharatPrices> bppetrolprices = null;
        public static IEnumerable<string[]> shellpetrolprices = null;

        /// <summary>
        /// Errors, including a timeout or denied location access, are caught, so position keeps its
        /// previous value.
        /// </summary>
        public static async void GetPosition()
        {
            Geolocator locator = new Geolocator();
            locator.DesiredAccuracyInMeters = 1000;
            try
            {
                // A cached fix up to one minute old may be returned; the call gives up after seven
                // seconds.
                position = await locator.GetGeopositionAsync(maximumAge: TimeSpan.FromMinutes(1), timeout: TimeSpan.FromSeconds(7));
            }
            catch { }
        }

        /// <summary>
        /// Unlike GetPosition, exceptions reach the awaiting caller and the shared position field
        /// is left untouched.
        /// </summary>
        public static async Task<Geoposition> GetPositionAsync()
        {
            Geolocator locator = new Geolocator();
            locator.DesiredAccuracyInMeters = 1000;
            return await locator.GetGeopositionAsync(maximumAge: TimeSpan.FromMinutes(1), timeout: TimeSpan.FromSeconds(7));
        }

        /// <summary>
        /// Returns null when position is null, when no component has the short name "IN", or when
        /// the request or parsing fails.
        /// </summary>
        public static async Task<Address> GetLocation()
        {
            Address address = null;
            try
            {
                if (position != null)
                {
                    string latLng = position.Coordinate.Latitude.ToString() + "," + position.Coordinate.Longitude.ToString();
                    string Url = "http://maps.googleapis.com/maps/api/geocode/json?latlng=" + latLng + "&sensor=true";
                    using Windows.Web.Http.HttpClient httpClient = new Windows.Web.Http.HttpClient();
                    var Response = await httpClient.GetAsync(new Uri(Url));
                    string result = await Response.Content.ReadAsStringAsync();
                    var geocodeResult = JsonConvert.DeserializeObject<RootObject>(result);
                    int ind = 0;
                    // Only the first geocode result is inspected, and the loop keeps the last
                    // matching index.
                    for (int i = 0; i < geocodeResult.Results[0].AddressComponents.Length; i++)
                    {
                        if (geocodeResult.Results[0].AddressComponents[i].ShortName == "IN")
                        {
                            ind = i;
                        }
                    }
                    // An index of 0 counts as not found. The state and city are taken from the one
                    // and two components before the country, e.g. with [city, state, country] the
                    // country is at 2, the state at 1 and the city at 0; a country at index 1
                    // makes ind - 2 negative, the throw is caught and null is returned.
                    if (ind != 0)
                    {                        
                            address = new Address()
                            {
                                Country = geocodeResult.Results[0].AddressComponents[ind].ShortName,
                                State = geocodeResult.Results[0].AddressComponents[ind - 1].ShortName,
                                City = geocodeResult.Results[0].AddressComponents[ind - 2].LongName
                            };                       
                    }
                }
            }
            catch { }
            return address;
        }
        
        public static async void GetHpPetrolPrices()
        {
            try
            {
                string uriStr = "http://hproroute.hpcl.co.in/StateDistrictMap_4/fetchmshsdprice.jsp?param=T&statecode=GJ?1418105765";
                using System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                // Asks for XML, since the body is deserialized into markers below.
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "text/html,application/xhtml+xml,application/xml");
                using var response = await httpClient.GetAsync(new Uri(uriStr));
                var stream = await response.Content.ReadAsStreamAsync();

                XmlSerializer ser = new XmlSerializer(typeof(markers));
                using StreamReader reader = new StreamReader(stream);

                // hppetrolprices is replaced only after the whole document deserializes; a partial
                // read leaves the old value.
                hppetrolprices = (markers)ser.Deserialize(reader);
            }
            catch { }
        }

        /// <summary>
        /// Fire-and-forget. bppetrolprices is set only after the spreadsheet has been read. Any
        /// failure is swallowed.
        /// </summary>
        public static async void GetBpPetrolPrices()
        {
            try
            {
                string url = "http://www.bharatpetroleum.in/YourCorner/PetroPrice.aspx?id=5";
                var doc = new HtmlDocument();
                using (Windows.Web.Http.HttpClient client = new Windows.Web.Http.HttpClient())
                {
                    string content = await client.GetStringAsync(new Uri(url, UriKind.Absolute));
                    doc.LoadHtml(content);
                }
                // A missing element or href attribute throws, which the catch swallows.
                string link = doc.GetElementbyId("lnkExcelFile").Attributes["href"].Value;
                string downLoadLink = link.Replace("..", "http://www.bharatpetroleum.in");
                // The check matches "xlsx" anywhere in the link, not only as its ending.
                if (!downLoadLink.Contains("xlsx"))
                {
                    downLoadLink = downLoadLink + ".xlsx";
                }

                Uri uri = new Uri(downLoadLink);
                var request = WebRequest.Create(uri);
                using var response = await request.GetResponseAsync();
                using var stream = response.GetResponseStream();
                ExcelReader excelReader = new ExcelReader();
                bppetrolprices = excelReader.StartReadFile(stream);
            }
            catch { }
        }

        public static async void GetShellPetrolPrices()
        {
            try
            {
                string url = "http://www.shell.in/products-services/on-the-road/fuels/fuel-pricing/pricing-board.html";
                var doc = new HtmlDocument();
                using (Windows.Web.Http.HttpClient client = new Windows.Web.Http.HttpClient())
                {
                    string content = await client.GetStringAsync(new Uri(url, UriKind.Absolute));
                    doc.LoadHtml(content);
                }
                // If no element has this id, table is null and the next call throws, so
                // shellpetrolprices keeps its previous value.
                var table = doc.GetElementbyId(" grey_global_table outer auto_width_left non_striped");

                // The query is lazy: rows are read from the loaded document each time the field is
                // enumerated, and rows without td cells yield empty arrays.
                shellpetrolprices =
                table.Descendants("tr")
                    .Select(n => n.Elements("td").Select(e => e.InnerText).ToArray());
            }
            catch { }
        }

        /// <summary>
        /// Takes degrees and returns metres: the haversine central angle c, in radians, times an
        /// Earth radius computed at the first point's latitude.
        /// </summary>
        public static double GetDistanceBetweenPoints(double lat1, double long1, double lat2, double long2)
        {
            // Dividing by 180 and multiplying by π converts degrees to radians.
            double dLat = (lat2 - lat1) / 180 * Math.PI;
            double dLong = (long2 - long1) / 180 * Math.PI;
            double a = (Math.Sin(dLat / 2) * Math.Sin(dLat / 2)) + Math.Cos(lat1 / 180 * Math.PI) * Math.Cos(lat2 / 180 * Math.PI) * Math.Sin(dLong / 2) * Math.Sin(dLong / 2);
            // c lies in [0, π]. For points one degree of latitude apart on the equator, c ≈
            // 0.0174533 and the result is about 6356750 × 0.0174533 ≈ 110,947 m.
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));            
            double equatorialRadius = 6378135;
            double polarRadius = 6356750;
            double d = Math.Pow((equatorialRadius * polarRadius), 2);
            double e = Math.Pow(equatorialRadius * Math.Cos(lat1 / 180 * Math.PI), 2) + Math.Pow(polarRadius * Math.Sin(lat1 / 180 * Math.PI), 2);
            

            // f equals R*r/sqrt((R*cosφ)^2+(r*sinφ)^2) for the equatorial radius R and the polar
            // radius r. At the equator (φ=0) this is r, so 6356750 m per radian of central angle.
            double f = Math.Sqrt(d / e);
            return f * c;
        }

        /// <summary>
        /// Throws if position or hppetrolprices is null, and Min throws on an empty marker array.
        /// IndexOf returns the first minimum, so ties go to the lowest index.
        /// </summary>
        public static markersMarker GetNearestDistance()
        {
            List<double> dist = new List<double>();

            double lat1 = position.Coordinate.Latitude;
            double long1 = position.Coordinate.Longitude;
            
            for (int i = 0; i < hppetrolprices.marker.Length; i++)
            {
                // Each coordinate is turned into a string and parsed back to double before use.
                double lat2 = double.Parse(hppetrolprices.marker[i].lat.ToString());
                double long2 = double.Parse(hppetrolprices.marker[i].lng.ToString());
                dist.Add(GetDistanceBetweenPoints(lat1, long1, lat2, long2));
            }
            int index = dist.IndexOf(dist.Min());
            return hppetrolprices.marker[index];           
        }

        /// <summary>
        /// Returns the last marker matching either the town name or the town code, or 0 when none
        /// match, which looks the same as a match at index 0.
        /// </summary>
        public static int GetHpKey()
        {
            int key = 0;
            for (int j = 0; j < hppetrolprices.marker.Length; j++)
            {
                if (hppetrolprices.marker[j].townname == "Ahmedabad" || hppetrolprices.marker[j].towncode == 6000)
                {                    
                    key = j;
                }
            }
           return key;            
        }

        /// <summary>
        /// Same scheme as GetHpKey: the last entry matching the capital or the state, else 0;
        /// throws while bppetrolprices is null.
        /// </summary>
        public static int GetBpKey()
        {
            int key = 0;
            for (int j = 0; j < bppetrolprices.Count; j++ )
            {
                if (bppetrolprices[j].state_capital == "AHMEDABAD" || bppetrolprices[j].state == "Gujarat")
                {
                    key = j;
                }
            }
            return key;
        }

        public static void LoadSettings()
        {
            var localSettings = Windows.Storage.ApplicationData.Current.LocalSettings;
            // The defaults are written only when the container is absent, so values already saved
            // are kept.
            if (!localSettings.Containers.ContainsKey("SettingsContainer"))
            {
                // Create it
                localSettings.CreateContainer("SettingsContainer",
                            Windows.Storage.ApplicationDataCreateDisposition.Always);

                // Write data
                localSettings.Containers["SettingsContainer"].Values["Location"] = true;
                localSettings.Containers["SettingsContainer"].Values["Reminder"] = false;
                // Update is stored as an int, Location and Reminder as bools.
                localSettings.Containers["SettingsContainer"].Values["Update"] = 0;
            }
        }
    }

    /// <summary>
    /// Filled by GetLocation: Country holds a short code, State a short name and City a long name.
    /// </summary>
    public class Address
    {
        public string Country { get; set; }
        public string State { get; set; }
        public string City { get; set; }
    }
}
