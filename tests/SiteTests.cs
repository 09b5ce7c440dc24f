/*
 * Tests that run FuelLibrary and ReminderTask against the replacement web sites. SitesFixture
 * starts them once for the class on their own port, and the code reaches them through http_proxy.
 * Each price test nulls its static field, starts the fire-and-forget fetch, then polls the field
 * with Result, so the assertions see fresh data. The expected towns, prices and counts come from
 * the data files the sites serve.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BackgroundServices;
using FuelLibrary;
using Microsoft.AspNetCore.Builder;
using Windows.ApplicationModel.Background;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the replacement web sites and points this process's proxy setting at them.
    /// </summary>
    public sealed class SitesFixture : IDisposable
    {
        internal const string Url = "http://127.0.0.1:5082";
        /// <summary>
        /// Started when the fixture is built, before the proxy setting points at it; Dispose stops
        /// it after the class's last test.
        /// </summary>
        private readonly WebApplication sites = ReplacementSites.Start(Url);

        public SitesFixture()
        {
            Environment.SetEnvironmentVariable("http_proxy", Url);
        }

        public void Dispose()
        {
            sites.StopAsync().Wait();
        }
    }

    public class SiteTests : IClassFixture<SitesFixture>
    {
        /// <summary>
        /// Polls up to 100 times at 100 ms, about ten seconds in all. On timeout it returns null
        /// rather than throwing, so the assertion that follows reports the failure.
        /// </summary>
        private static async Task<T> Result<T>(Func<T> field) where T : class
        {
            for (int i = 0; i < 100 && field() == null; i++)
            {
                await Task.Delay(100);
            }
            return field();
        }

        [Fact]
        public async Task AddressOfAPositionInGujaratOrNoneWithoutAPosition()
        {
            Environment.SetEnvironmentVariable("GEOPOSITION", "22.31,73.18");
            DatabaseHelper.position = await DatabaseHelper.GetPositionAsync();
            Address address = await DatabaseHelper.GetLocation();
            // City holds the nearest town's long name, while State and Country hold the short
            // names of the state and country components.
            Assert.Equal(new[] { "IN", "GJ", "Vadodara" }, new[] { address.Country, address.State, address.City });

            DatabaseHelper.position = null;
            Assert.Null(await DatabaseHelper.GetLocation());
        }

        [Fact]
        public async Task HpPricesGiveTheNearestTownAndAhmedabad()
        {
            Environment.SetEnvironmentVariable("GEOPOSITION", "21.2,72.8");
            DatabaseHelper.position = await DatabaseHelper.GetPositionAsync();
            DatabaseHelper.hppetrolprices = null;
            DatabaseHelper.GetHpPetrolPrices();
            // One marker per town row of hp.csv, since the site turns each row after the header
            // into a marker.
            Assert.Equal(5, (await Result(() => DatabaseHelper.hppetrolprices)).marker.Length);
            Assert.Equal("Surat", DatabaseHelper.GetNearestDistance().townname);
            // GetHpKey is the index of the Ahmedabad marker, the town used when no nearer Gujarat
            // town applies.
            Assert.Equal(2, DatabaseHelper.GetHpKey());
        }

        [Fact]
        public async Task BpPricesComeFromTheSpreadsheet()
        {
            DatabaseHelper.bppetrolprices = null;
            DatabaseHelper.GetBpPetrolPrices();
            // Four rows follow the spreadsheet's header, and GetBpKey points at the one whose
            // capital is AHMEDABAD.
            Assert.Equal(4, (await Result(() => DatabaseHelper.bppetrolprices)).Count);
            Assert.Equal(1, DatabaseHelper.GetBpKey());
            Assert.Equal("AHMEDABAD", DatabaseHelper.bppetrolprices[1].state_capital);
        }

        [Fact]
        public async Task ShellPricesAreHandedOn()
        {
            DatabaseHelper.shellpetrolprices = null;
            DatabaseHelper.GetShellPetrolPrices();
            // Empty rows are dropped before counting and indexing.
            var rows = (await Result(() => DatabaseHelper.shellpetrolprices)).Where(row => row.Length > 0).ToList();
            Assert.Equal(new[] { "Ahmedabad", "96.01", "91.64" }, rows[1]);
            Assert.Equal(3, rows.Count);
        }

        [Theory]
        [InlineData("22.56,72.93", "Toast: Vadodara / Anand", "Toast: Petrol : 94.32 Diesel : 89.99")]
        [InlineData("19.1,72.9", "Toast: HP Petrol Prices Ahmedabad", "Toast: Petrol : 94.49 Diesel : 90.17")]
        [InlineData("-20,80", "Toast: HP Petrol Prices Ahmedabad", "Toast: Petrol : 94.49 Diesel : 90.17")]
        public async Task ReminderShowsTheNearestTownInGujaratElseAhmedabad(string position, string title, string content)
        {
            Environment.SetEnvironmentVariable("GEOPOSITION", position);
            var output = new StringWriter();
            Console.SetOut(output);
            var instance = new BackgroundTaskInstance();
            new ReminderTask().Run(instance);
            await instance.Completed.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal(new[] { title, content }, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void ReminderIsRegisteredOnce()
        {
            ReminderTask.Register(15);
            Assert.True(ReminderTask.IsTaskRegistered());
            // Registering a second time must not add a second TimerTask registration, and
            // Unregister then leaves none.
            ReminderTask.Register(15);
            Assert.Single(BackgroundTaskRegistration.AllTasks.Values, task => task.Name == "TimerTask");
            ReminderTask.Unregister();
            Assert.False(ReminderTask.IsTaskRegistered());
        }
    }
}
