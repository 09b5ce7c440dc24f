// Does Windows' part in running ReminderTask (register, run with a task instance, wait for its deferral,
// unregister), then calls the library as the app does. Started by example/run, which starts the replacement web
// sites and sets http_proxy and GEOPOSITION.
using System;
using System.Threading.Tasks;
using BackgroundServices;
using FuelLibrary;
using Windows.ApplicationModel.Background;

DatabaseHelper.LoadSettings();
ReminderTask.Register(15);
Console.WriteLine("Reminder registered: " + ReminderTask.IsTaskRegistered());

var instance = new BackgroundTaskInstance();
new ReminderTask().Run(instance);
await instance.Completed;
ReminderTask.Unregister();
Console.WriteLine("Reminder registered: " + ReminderTask.IsTaskRegistered());

DatabaseHelper.GetPosition();
var position = await Result(() => DatabaseHelper.position);
Console.WriteLine("Position: " + position.Coordinate.Latitude + ", " + position.Coordinate.Longitude);

Address address = await DatabaseHelper.GetLocation();
Console.WriteLine(address == null ? "Address: none" : "Address: " + address.City + ", " + address.State + ", " + address.Country);

DatabaseHelper.GetHpPetrolPrices();
await Result(() => DatabaseHelper.hppetrolprices);
markersMarker nearest = DatabaseHelper.GetNearestDistance();
markersMarker ahmedabad = DatabaseHelper.hppetrolprices.marker[DatabaseHelper.GetHpKey()];
Console.WriteLine("HP nearest: " + nearest.townname + " Petrol : " + nearest.ms + " Diesel : " + nearest.hsd);
Console.WriteLine("HP default: " + ahmedabad.townname + " Petrol : " + ahmedabad.ms + " Diesel : " + ahmedabad.hsd);

DatabaseHelper.GetBpPetrolPrices();
await Result(() => DatabaseHelper.bppetrolprices);
BharatPrices bp = DatabaseHelper.bppetrolprices[DatabaseHelper.GetBpKey()];
Console.WriteLine("BP: " + DatabaseHelper.bppetrolprices.Count + " rows, default " + bp.state + " / " + bp.state_capital);

DatabaseHelper.GetShellPetrolPrices();
foreach (string[] row in await Result(() => DatabaseHelper.shellpetrolprices))
{
    Console.WriteLine("Shell: " + string.Join(" ", row));
}

// Waits for a fire-and-forget call's result in its static field.
static async Task<T> Result<T>(Func<T> field) where T : class
{
    for (int i = 0; i < 100 && field() == null; i++)
    {
        await Task.Delay(100);
    }
    return field() ?? throw new TimeoutException("No result after 10 seconds.");
}
