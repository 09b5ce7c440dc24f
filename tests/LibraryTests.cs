/*
 * Tests of DatabaseHelper, ReminderTask and the settings that run without the replacement web
 * sites answering. The tests share static fields, environment settings and console output, so the
 * assembly attribute turns off parallel test runs.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BackgroundServices;
using FuelLibrary;
using Windows.ApplicationModel.Background;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public async Task PositionIsTheDeviceFixOrNoneWithoutOne()
        {
            Environment.SetEnvironmentVariable("GEOPOSITION", "23.25,69.67");
            var fix = await DatabaseHelper.GetPositionAsync();
            Assert.Equal(23.25, fix.Coordinate.Latitude);
            Assert.Equal(69.67, fix.Coordinate.Longitude);

            Environment.SetEnvironmentVariable("GEOPOSITION", null);
            await Assert.ThrowsAnyAsync<Exception>(() => DatabaseHelper.GetPositionAsync());
            DatabaseHelper.position = null;
            DatabaseHelper.GetPosition();
            await Task.Delay(200);
            Assert.Null(DatabaseHelper.position);
        }

        [Fact]
        public async Task ReminderAndPricesEndQuietlyWithoutAPositionOrTheSites()
        {
            // The replacement sites run only while SiteTests runs, so nothing answers on their address here.
            Environment.SetEnvironmentVariable("http_proxy", SitesFixture.Url);
            // Console output is captured so the test can check that no toast line was written.
            var output = new StringWriter();
            Console.SetOut(output);
            // A null position covers the case with no fix. The point in Gujarat covers a fix whose
            // geocoder and price sites cannot be reached.
            foreach (string position in new[] { null, "22.56,72.93" })
            {
                Environment.SetEnvironmentVariable("GEOPOSITION", position);
                var instance = new BackgroundTaskInstance();
                new ReminderTask().Run(instance);
                // Bounds the wait at 20 seconds in case the deferral is never completed.
                await instance.Completed.WaitAsync(TimeSpan.FromSeconds(20));
            }
            Assert.Equal("", output.ToString());

            // The fields are nulled first so that a value left by another test cannot pass. After
            // a second, the unreachable sites must still have left them null.
            DatabaseHelper.bppetrolprices = null;
            DatabaseHelper.shellpetrolprices = null;
            DatabaseHelper.GetBpPetrolPrices();
            DatabaseHelper.GetShellPetrolPrices();
            await Task.Delay(1000);
            Assert.Null(DatabaseHelper.bppetrolprices);
            Assert.Null(DatabaseHelper.shellpetrolprices);
        }

        [Fact]
        public void DistanceOfOneDegreeOfLatitudeFromTheEquator()
        {
            // The expected distance from the origin to one degree north, compared to one decimal
            // place.
            Assert.Equal(110946.2, DatabaseHelper.GetDistanceBetweenPoints(0, 0, 1, 0), 1);
        }

        [Fact]
        public void SettingsDefaultsAreWrittenOnce()
        {
            DatabaseHelper.LoadSettings();
            var values = Windows.Storage.ApplicationData.Current.LocalSettings.Containers["SettingsContainer"].Values;
            Assert.Equal(true, values["Location"]);
            Assert.Equal(false, values["Reminder"]);
            Assert.Equal(0, values["Update"]);

            // Changing Reminder and loading again shows that an existing value is kept, not reset
            // to its default.
            values["Reminder"] = true;
            DatabaseHelper.LoadSettings();
            Assert.Equal(true, values["Reminder"]);
        }
    }
}
