/*
 * Tests single and cyclic reads of device states: button texts and enabling, the row styles while
 * a device is scanned, the STATUS_SORT and TIMESTAMP cells, the summary label, the cycle counters,
 * and the error shown when nothing is selected.
 */
using System;
using System.Windows.Forms;
using PWID;
using Xunit;

namespace PWDiagnosisDeviceStateManager.Tests
{
    public class ReadStateTests
    {
        /// <summary>
        /// Starts an update with no nodes directly on the host's diagnosis service. The check
        /// passes when a result comes back and completes before Pump's timeout.
        /// </summary>
        private static void AssertNoUpdateRuns(Session session)
        {
            PWID.Interfaces.IPACTwareAsyncResult lResult = session.Host.Kernel.Diagnosis.BeginDiagnosisUpdate("", new IPACTwareProjectNode[0], false, 0);
            Assert.NotNull(lResult);
            Session.Pump(() => lResult.IsCompleted);
        }

        [Fact]
        public void OnePassFillsTheSelectedRowsOnlyAndTheSummaryNamesTheWorstState()
        {
            using (Session lSession = new Session())
            {
                // A click in the SELECTED column toggles that row's check box.
                lSession.ClickCell(lSession.Tree, lSession.RowOf("FT-201").Index, "SELECTED");
                lSession.ClickCell(lSession.Tree, lSession.RowOf("PT-101").Index, "SELECTED");
                Button lRead = lSession.Get<Button>("bReadDeviceState");

                lRead.PerformClick();

                // While a single read runs, the button becomes its own stop button, and the cyclic
                // button is disabled.
                Assert.Equal("Stop reading device state(s)", lRead.Text);
                Assert.False(lSession.Get<Button>("bReadDeviceStateCyclical").Enabled);
                bool lHighlighted = false;
                // Pump checks the condition many times. Because |= keeps any true, the wait ends
                // only after PT-101 has once been seen in SCANHIGHLIGHT style and the button text
                // is back. A highlight missed between checks would end in a timeout.
                Session.Pump(() => (lHighlighted |= lSession.RowOf("PT-101").Style.Name == "SCANHIGHLIGHT") && lRead.Text == "Read device state(s) from device(s)");
                Assert.Equal("ONLINE", lSession.RowOf("PT-101").Style.Name);
                Assert.True(lSession.Get<Button>("bReadDeviceStateCyclical").Enabled);
                // STATUS_SORT holds the integer value of the state that was read.
                Assert.Equal((int)PACTwareEnumProjectNodeDiagnosisState.Failure, lSession.Tree[lSession.RowOf("PT-101").Index, "STATUS_SORT"]);
                Assert.Equal((int)PACTwareEnumProjectNodeDiagnosisState.CheckFunction, lSession.Tree[lSession.RowOf("FT-201").Index, "STATUS_SORT"]);
                Assert.IsType<DateTime>(lSession.Tree[lSession.RowOf("FT-201").Index, "TIMESTAMP"]);
                // TT-102 was not selected, so it was never read and has no timestamp.
                Assert.Null(lSession.Tree[lSession.RowOf("TT-102").Index, "TIMESTAMP"]);
                // The summary names Failure, the higher-priority state of the two that were read.
                Assert.Equal("One or more devices are in state 'Failure'", lSession.Get<Label>("labelSummary").Text);
            }
        }

        [Fact]
        public void ACyclicReadCountsItsCyclesAndStopsOnTheSecondClick()
        {
            // Opening for PT-205 checks only that device, so a read needs no clicks first.
            using (Session lSession = new Session("PT-205"))
            {
                Button lCyclic = lSession.Get<Button>("bReadDeviceStateCyclical");
                ToolStripStatusLabel lCount = lSession.Get<ToolStripStatusLabel>("toolStripStatusLabelCylceCount");

                lCyclic.PerformClick();
                Assert.False(lSession.Get<Button>("bReadDeviceState").Enabled);
                // Waits until two cycles have finished, then the second click stops the cyclic
                // read.
                Session.Pump(() => lCount.Text == "Count of completed cycles: 2");
                lCyclic.PerformClick();

                Session.Pump(() => lCyclic.Text == "Read device state(s) from device(s) cyclical");
                Assert.True(lSession.Get<Button>("bReadDeviceState").Enabled);
                // The last cycle took under one second, shown with a dot as the decimal sign.
                Assert.StartsWith("Last cycle time: 0.", lSession.Get<ToolStripStatusLabel>("toolStripStatusLabelLastCycleTime").Text);
                AssertNoUpdateRuns(lSession);
            }
        }

        [Fact]
        public void WithNoDeviceSelectedEitherButtonShowsTheMessageAndStartsNoUpdate()
        {
            using (Session lSession = new Session())
            {
                foreach (string lButton in new[] { "bReadDeviceState", "bReadDeviceStateCyclical" })
                {
                    // CloseMessageBox returns "caption|text", so "Error" below is the box's
                    // caption.
                    string lMessage = Session.CloseMessageBox(() => lSession.Get<Button>(lButton).PerformClick());

                    Assert.Equal("Error|No device selected. Please select at least one device!", lMessage);
                }
                AssertNoUpdateRuns(lSession);
            }
        }
    }
}
