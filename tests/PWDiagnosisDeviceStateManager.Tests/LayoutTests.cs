/*
 * Tests that clicks on the ADDRESS header sort the tree, and that the grid layout, sort order,
 * cycle time and window width are restored when the window is closed and opened again.
 */
using System.Windows.Forms;
using Xunit;

namespace PWDiagnosisDeviceStateManager.Tests
{
    public class LayoutTests
    {
        [Fact]
        public void HeaderClicksSortByAddressNumericallyUpThenDownKeepingSubDevicesUnderTheirDevice()
        {
            using (Session lSession = new Session())
            {
                lSession.ClickCell(lSession.Tree, 0, "ADDRESS");
                // The first click sorts ascending. PT-205, the only child of GW-204, stays
                // directly under it rather than taking its own place in the order.
                Assert.Equal(new[] { "GW-204", "PT-205", "PT-101", "TT-102", "FT-201", "LT-202", "XV-203" }, lSession.Tags);

                lSession.ClickCell(lSession.Tree, 0, "ADDRESS");
                // The second click reverses the order of the devices. The pair GW-204 and PT-205
                // stays together, with the parent still above its child.
                Assert.Equal(new[] { "XV-203", "LT-202", "FT-201", "TT-102", "PT-101", "GW-204", "PT-205" }, lSession.Tags);
            }
        }

        [Fact]
        public void ColumnsSortSizeAndCycleTimeSurviveClosingAndReopeningTheWindow()
        {
            using (Session lSession = new Session())
            {
                lSession.ClickCell(lSession.Tree, 0, "ADDRESS");
                lSession.ClickCell(lSession.Tree, 0, "ADDRESS");
                lSession.Tree.Cols["DEVICETYPE"].Visible = false;
                lSession.Tree.Cols["TIMESTAMP"].Move(3);
                lSession.Tree.Cols["NAME"].Width = 181;
                // numericUpDown holds the cycle time.
                lSession.Get<NumericUpDown>("numericUpDown").Value = 5;
                lSession.Window.Width += 120;
                // Pump lets the resize run before the form's width is recorded.
                Session.Pump();
                int lWidth = lSession.Form.Width;

                lSession.Window.Close();
                // Opening from the View menu (tag null) creates a new MainForm. Open reads the
                // grids again from that new form, so the asserts below check restored state, not
                // the old controls.
                lSession.Open(null);

                Assert.False(lSession.Tree.Cols["DEVICETYPE"].Visible);
                Assert.Equal(3, lSession.Tree.Cols["TIMESTAMP"].Index);
                Assert.Equal(181, lSession.Tree.Cols["NAME"].Width);
                Assert.Equal(new[] { "XV-203", "LT-202", "FT-201", "TT-102", "PT-101", "GW-204", "PT-205" }, lSession.Tags);
                // An image on the ADDRESS header cell shows the restored sort.
                Assert.NotNull(lSession.Tree.GetCellImage(0, lSession.Tree.Cols["ADDRESS"].Index));
                Assert.Equal(5, lSession.Get<NumericUpDown>("numericUpDown").Value);
                Assert.Equal(lWidth, lSession.Form.Width);
            }
        }
    }
}
