/*
 * Runs as a timer-triggered background task that gets the device position, reverse-geocodes it,
 * downloads an XML list of petrol and diesel prices, and shows one town's prices in a toast. Run
 * holds a deferral that each exit path completes, so the system keeps the task alive across its
 * awaits. The position and the parsed prices go to DatabaseHelper through its static fields before
 * GetHpKey or GetNearestDistance are called. Register, Unregister and IsTaskRegistered find the
 * registration through the shared TaskName.
 */
using System;
using Windows.ApplicationModel.Background;
using Windows.Web.Http;
using Newtonsoft.Json;
using FuelLibrary;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using Windows.Devices.Geolocation;
using System.IO;
using System.Xml.Serialization;
using Windows.UI.Notifications;

namespace BackgroundServices
{
    public sealed class ReminderTask : IBackgroundTask
    {
        /// <summary>
        /// The interface's Run returns void, so this returns at its first await, and only the
        /// deferral below keeps the task alive until Complete is called.
        /// </summary>
        public async void Run(IBackgroundTaskInstance taskInstance)
        {

            CancellationTokenSource geocodeCancellation = new CancellationTokenSource();
            var deferral = taskInstance.GetDeferral();


            Geoposition position;
            try
            {
                position = await DatabaseHelper.GetPositionAsync();
            }
            catch (Exception)
            {
                // Location is off or gave no fix in time: there is nothing to look up.
                deferral.Complete();
                return;
            }
            // Set before any DatabaseHelper lookup below runs, so those calls see this run's fix.
            DatabaseHelper.position = position;

            // Latitude 23.02 and longitude 72.57 give "23.02,72.57".
            string latLng = position.Coordinate.Latitude.ToString() + "," + position.Coordinate.Longitude.ToString();

            string uri = "http://maps.googleapis.com/maps/api/geocode/json?latlng=" + latLng + "&sensor=true";

            using HttpClient geocodeClient = new HttpClient();

            // Cancelling the task cancels this token, so a pending geocode request ends with
            // TaskCanceledException. That and a failed request are swallowed and leave
            // geocodeResult as an empty RootObject, which sends the run to the default town.
            taskInstance.Canceled += (sender, reason) => geocodeCancellation.Cancel();
            RootObject geocodeResult = new RootObject();
            try
            {
                HttpResponseMessage httpResponseMessage = await geocodeClient.GetAsync(new Uri(uri)).AsTask(geocodeCancellation.Token);
                string jsonResult = await httpResponseMessage.Content.ReadAsStringAsync().AsTask(geocodeCancellation.Token);
                geocodeResult = JsonConvert.DeserializeObject<RootObject>(jsonResult);
            }
            catch (Exception) { }

            //The XML we want to download
            var uriForPrices = "http://hproroute.hpcl.co.in/StateDistrictMap_4/fetchmshsdprice.jsp?param=T&statecode=GJ?1418105765";


            using HttpClient pricesClient = new HttpClient();
            // This is a separate token, and each Canceled handler cancels only its own source. A
            // cancellation therefore stops whichever request is pending.
            CancellationTokenSource pricesCancellation = new CancellationTokenSource();

            //To handle cancel
            taskInstance.Canceled += (sender, reason) => pricesCancellation.Cancel();
            try
            {
                HttpResponseMessage httpResponseMessage = await pricesClient.GetAsync(new Uri(uriForPrices)).AsTask(pricesCancellation.Token);
                string pricesXml = await httpResponseMessage.Content.ReadAsStringAsync().AsTask(pricesCancellation.Token);


                // Deserialize
                XmlSerializer serializer = new XmlSerializer(typeof(markers));

                using (TextReader sr = new StringReader(pricesXml))
                {
                    // If the XML does not match markers, Deserialize throws, and the catch below
                    // ends the run without a toast.
                    DatabaseHelper.hppetrolprices = (markers)serializer.Deserialize(sr);
                }
                
            }
            catch (Exception)
            {
                // Cancelled or failed: there are no prices to show.
                deferral.Complete();
                return;
            }


            string toastTitle = "";
            string toastContent = "";
            int pos=0;
            // The loop looks for a country entry "IN" directly preceded by a state entry "GJ", and
            // the last match wins. A null Results or an empty list gives a bound of 0, so the loop
            // never runs.
            for (int i = 0; i < (geocodeResult.Results?.FirstOrDefault()?.AddressComponents.Length ?? 0); i++)
            {
                if (geocodeResult.Results[0].AddressComponents[i].ShortName == "IN" && geocodeResult.Results[0].AddressComponents[i - 1].ShortName == "GJ")
                {
                    pos = i;
                }
            }
            // pos stays 0 when there is no result or no "IN" entry follows a "GJ" entry, so 0 doubles
            // as "not found" and sends the run to the default town.
            if (pos == 0) //If not in Gujarat, India take the default town
            {
                int key = DatabaseHelper.GetHpKey();
                // The key from GetHpKey indexes straight into the downloaded marker array.
                markersMarker marker= DatabaseHelper.hppetrolprices.marker[key];

                toastTitle = "HP Petrol Prices " + marker.townname;
                toastContent = "Petrol : " + marker.ms + " Diesel : " + marker.hsd;

            }
            else
            {
                // This relies on the component order city, state, country. With pos 5, State comes
                // from entry 4 and City from entry 3. Only City reaches the toast.
                Address address = new Address
                {
                    Country = geocodeResult.Results[0].AddressComponents[pos].ShortName,
                    State = geocodeResult.Results[0].AddressComponents[pos - 1].ShortName,
                    City = geocodeResult.Results[0].AddressComponents[pos - 2].LongName,
                };
                markersMarker marker = DatabaseHelper.GetNearestDistance();
                toastTitle = marker.townname + " / " + address.City;
                toastContent = "Petrol : " + marker.ms + " Diesel : " + marker.hsd;


            }
            
            
           // Both branches above assign non-empty text, so each run that gets this far reaches the
           // toast code.
           if (toastContent != "" || toastTitle != "")
           {
                // ToastText02 has two text elements: the first holds the title and the second
                // holds the body.
                var toastXml = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastText02);
                var toastNodeList = toastXml.GetElementsByTagName("text");
                toastNodeList.ElementAt(0).AppendChild(toastXml.CreateTextNode(toastTitle));
                toastNodeList.ElementAt(1).AppendChild(toastXml.CreateTextNode(toastContent));

                var toast = new ToastNotification(toastXml);
                var toastNotifier = ToastNotificationManager.CreateToastNotifier();
                toastNotifier.Show(toast);
           }


            //Complete  your reminder job

            deferral.Complete();

        }

        /// <summary>
        /// Register, Unregister and IsTaskRegistered all match the registration by this name.
        /// </summary>
        private static string TaskName = "TimerTask";

        /// <summary>
        /// This does nothing when a task with this name exists, so repeated calls never stack
        /// timers. The second TimeTrigger argument makes the trigger one-shot, and time is its
        /// freshness interval in minutes. Callers cannot await this async void method.
        /// </summary>
        public static async void Register(uint time)
        {
            if (!IsTaskRegistered())
            {
                await BackgroundExecutionManager.RequestAccessAsync();

                var builder = new BackgroundTaskBuilder();

                builder.Name = TaskName;
                builder.TaskEntryPoint = typeof(ReminderTask).FullName;
                builder.SetTrigger(new TimeTrigger(time, true));

                builder.Register();
            }
        }

       public static void Unregister()
       {
            // When no registration matches, FirstOrDefault returns a default pair whose Value is
            // null, hence the check. Unregister(true) also cancels a running instance.
            var task = BackgroundTaskRegistration.AllTasks.FirstOrDefault(kvp => kvp.Value.Name == TaskName);
            if (task.Value != null)
                task.Value.Unregister(true);
       }

        public static bool IsTaskRegistered()
        {
            bool isTaskRegistered = false;

            // This uses the same lookup as Unregister. It returns true when at least one
            // registration carries TaskName.
            var task = BackgroundTaskRegistration.AllTasks.FirstOrDefault(kvp => kvp.Value.Name == TaskName);
            if (task.Value != null)
                isTaskRegistered = true;

            return isTaskRegistered;
        }
    }
}
