using System;
using System.Threading.Tasks;
using FuelLibrary;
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
        public void DistanceOfOneDegreeOfLatitudeFromTheEquator()
        {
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

            values["Reminder"] = true;
            DatabaseHelper.LoadSettings();
            Assert.Equal(true, values["Reminder"]);
        }
    }
}
