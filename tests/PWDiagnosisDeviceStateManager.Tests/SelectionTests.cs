/*
 * Tests how devices are selected: their own check boxes, the All and None buttons, and protocol
 * check boxes. Also tests the saved selection after a restart, closing and reopening the project,
 * and the add-in's entry on a device while the window is open.
 */
using System.Windows.Forms;
using Xunit;

namespace PWDiagnosisDeviceStateManager.Tests
{
    public class SelectionTests
    {
        [Fact]
        public void AClickOnADeviceCheckBoxSelectsAndDeselectsIt()
        {
            using (Session lSession = new Session())
            {
                lSession.ClickCell(lSession.Tree, lSession.RowOf("TT-102").Index, "SELECTED");
                Assert.Equal(new[] { "TT-102" }, lSession.CheckedTags);

                lSession.ClickCell(lSession.Tree, lSession.RowOf("TT-102").Index, "SELECTED");
                Assert.Empty(lSession.CheckedTags);
            }
        }

        [Fact]
        public void AllAndNoneSelectAndDeselectEveryDevice()
        {
            using (Session lSession = new Session())
            {
                lSession.Get<Button>("bSelectAll").PerformClick();
                Assert.Equal(lSession.Tags, lSession.CheckedTags);

                lSession.Get<Button>("bSelectNone").PerformClick();
                Assert.Empty(lSession.CheckedTags);
            }
        }

        [Fact]
        public void AProtocolCheckBoxSelectsExactlyTheDevicesUsingIt()
        {
            using (Session lSession = new Session())
            {
                lSession.ClickCell(lSession.Tree, lSession.RowOf("LT-202").Index, "SELECTED");

                // Protocol row 1 is HART in the full project. Ticking it replaces the selection,
                // so LT-202, checked before, ends up unchecked.
                lSession.ClickCell(lSession.Protocols, 1, "SELECTED");

                Assert.Equal(new[] { "PT-101", "TT-102", "PT-205" }, lSession.CheckedTags);
            }
        }

        [Fact]
        public void SavedSelectionComesBackAfterARestartWithTheProtocolTickedButNotReapplied()
        {
            using (Session lSession = new Session())
            {
                lSession.ClickCell(lSession.Protocols, 1, "SELECTED");
                // TT-102, just checked by the protocol, is unchecked again before the project is
                // saved.
                lSession.ClickCell(lSession.Tree, lSession.RowOf("TT-102").Index, "SELECTED");
                lSession.Host.SaveProject();
            }

            // keepSettings leaves the registry, project and data file from the first Session in
            // place. If the ticked HART row were applied again on load, TT-102 would be checked
            // too.
            using (Session lRestarted = new Session(keepSettings: true))
            {
                Assert.Equal(new[] { "PT-101", "PT-205" }, lRestarted.CheckedTags);
                Assert.Equal(new[] { "HART" }, lRestarted.CheckedProtocols);
            }
        }

        [Fact]
        public void ClosingTheProjectEmptiesTheWindowAndOpeningItRebuildsIt()
        {
            using (Session lSession = new Session())
            {
                lSession.Host.CloseProject();
                Session.Pump();
                // Only the header rows remain in both grids.
                Assert.Equal(1, lSession.Tree.Rows.Count);
                Assert.Equal(1, lSession.Protocols.Rows.Count);
                Assert.Equal("", lSession.Get<Label>("labelSummary").Text);

                lSession.Host.OpenProject();
                Session.Pump();
                Assert.Equal(7, lSession.Tags.Length);
            }
        }

        [Fact]
        public void TheAddinsEntryOnADeviceWhileTheWindowIsOpenSelectsThatDevice()
        {
            using (Session lSession = new Session())
            {
                // Open takes the newest window whose control is the main form. The list still has
                // all 7 devices, and only LT-202 is checked.
                lSession.Open("LT-202");

                Assert.Equal(7, lSession.Tags.Length);
                Assert.Equal(new[] { "LT-202" }, lSession.CheckedTags);
            }
        }
    }
}
