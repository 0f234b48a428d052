/*
 * Checks the static BatteryManagement API against a Board file: every reading from the sample
 * file, the offline and sleeping flags, the failure values after Stop, and that SetFunction and
 * SetShippingMode reach the file. Parallel runs are turned off because every Board sets the same
 * process-wide environment variable and the API is static.
 */
using Xunit;
using ZalroRio;
using static ZalroRio.BatteryManagement;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    public class BatteryManagementTests {
        [Fact]
        public void ReadsTheBoard() {
            // The Board is made first, so the variable already names its copy when Start runs.
            using (new Board()) {
                Assert.True(BatteryManagement.Start());
                Assert.Equal(DeviceStatus.Online, CheckDevice());
                Assert.Equal(SleepStatus.Awake, GetSleep());
                // These expected values are the ones in the sample board file that Board copies.
                Assert.Equal(new Information("BI-300", "1.02", 2), GetInformation());
                Assert.Equal(new Battery(87, 64, 31.5, 29.8, true, false, true, true, true), GetBattery());
                Assert.Equal(new Charger(27.4, 26.9, 18.6, 1.55, 12), GetCharger());
                Assert.Equal(new Function(true, false, true, false, 30, 60, 5, 600), GetFunction());
                Assert.True(BatteryManagement.Stop());
            }
        }

        [Fact]
        public void ReadsOfflineAndSleeping() {
            using (Board board = new Board()) {
                // The file is edited before Start, and the reads reflect the new values.
                board["Alive"] = "0";
                board["Sleep"] = "1";
                BatteryManagement.Start();
                Assert.Equal(DeviceStatus.Offline, CheckDevice());
                Assert.Equal(SleepStatus.Sleeping, GetSleep());
                BatteryManagement.Stop();
            }
        }

        [Fact]
        public void CallsAfterStopFailWithTheDefaults() {
            using (Board board = new Board()) {
                BatteryManagement.Start();
                BatteryManagement.Stop();
                // After Stop, every read returns its failure value and both writes return false.
                Assert.Equal(DeviceStatus.CommunicationFailed, CheckDevice());
                Assert.Equal(SleepStatus.ReadFailed, GetSleep());
                Assert.Equal(new Information("N/A", "N/A", 0), GetInformation());
                Assert.Equal(Battery.Default, GetBattery());
                Assert.Equal(Charger.Default, GetCharger());
                Assert.Equal(Function.Default, GetFunction());
                Assert.False(SetFunction(new Function(true, true, true, true, 1, 1, 1, 1)));
                Assert.False(SetShippingMode(1));
                // Sec1 still holds the sample's 30, so the failed SetFunction left the file as it
                // was.
                Assert.Equal("30", board["Sec1"]);
            }
        }

        [Fact]
        public void SetFunctionIsReadBack() {
            using (Board board = new Board()) {
                Function function = new Function(false, true, false, true, 15, 45, 8, 1200);
                BatteryManagement.Start();
                Assert.True(SetFunction(function));
                Assert.Equal(function, GetFunction());
                // The board stores the number as plain text, which the indexer reads back here.
                Assert.Equal("1200", board["Sec4"]);
                BatteryManagement.Stop();
            }
        }

        [Fact]
        public void ShippingModeReachesTheBoard() {
            using (Board board = new Board()) {
                BatteryManagement.Start();
                Assert.True(SetShippingMode(2));
                // The battery number reaches the file exactly as given.
                Assert.Equal("2", board["ShippingMode"]);
                BatteryManagement.Stop();
            }
        }
    }
}
