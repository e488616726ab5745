/*
 * Tests the window's contents after opening from the View menu compared with a device's menu, and
 * the order of diagnosis-state priorities in Manager.
 */
using System.Linq;
using PWDiagnosisDeviceStateManager.BusinessObjects;
using PWID;
using Xunit;

namespace PWDiagnosisDeviceStateManager.Tests
{
    public class OpenWindowTests
    {
        [Fact]
        public void FromTheViewMenuTheWindowListsEveryDeviceAsATreeAndTheirProtocolsNoneSelected()
        {
            using (Session lSession = new Session())
            {
                // Tags are read top to bottom, so this also fixes the tree order of the sample
                // project.
                Assert.Equal(new[] { "PT-101", "TT-102", "FT-201", "LT-202", "XV-203", "GW-204", "PT-205" }, lSession.Tags);
                Assert.Equal(1, lSession.RowOf("GW-204").Node.Children);
                Assert.Equal("A1", lSession.Tree[lSession.RowOf("GW-204").Index, "ADDRESS"]);
                Assert.Equal("DP/HART gateway DTM", lSession.Tree[lSession.RowOf("GW-204").Index, "DEVICETYPE"]);
                Assert.Equal((int)PACTwareEnumNodeOnlineState.ConnectedOnline, lSession.Tree[lSession.RowOf("PT-101").Index, "ONLINESTATE_SORT"]);
                // Protocol rows start at 1 because row 0 is the header; column 2 holds the
                // protocol name.
                Assert.Equal(new[] { "HART", "PROFIBUS DP" }, Enumerable.Range(1, lSession.Protocols.Rows.Count - 1).Select(i => lSession.Protocols[i, 2]));
                // Opening from the View menu checks nothing. Opening for a device checks its whole
                // subtree, as the next test shows.
                Assert.Empty(lSession.CheckedTags);
            }
        }

        [Fact]
        public void ForADeviceTheWindowListsItsSubtreeAllSelected()
        {
            using (Session lSession = new Session("GW-204"))
            {
                // Only GW-204 and the one child under it are listed.
                Assert.Equal(new[] { "GW-204", "PT-205" }, lSession.Tags);
                Assert.Equal(new[] { "GW-204", "PT-205" }, lSession.CheckedTags);
                Assert.Equal(new[] { "PROFIBUS DP", "HART" }, Enumerable.Range(1, lSession.Protocols.Rows.Count - 1).Select(i => lSession.Protocols[i, 2]));
            }
        }
    }

    public class ManagerTests
    {
        [Fact]
        public void PriorityRanksFailureOverCheckFunctionOverOutOfSpecificationOverMaintenanceAndPassesUnknownValues()
        {
            PACTwareEnumProjectNodeDiagnosisState[] lWorstFirst =
            {
                PACTwareEnumProjectNodeDiagnosisState.Failure, PACTwareEnumProjectNodeDiagnosisState.CheckFunction,
                PACTwareEnumProjectNodeDiagnosisState.OutOfSpecification, PACTwareEnumProjectNodeDiagnosisState.MaintenanceRequired,
                PACTwareEnumProjectNodeDiagnosisState.DiagnosisActive, PACTwareEnumProjectNodeDiagnosisState.DiagnosisPassive,
                PACTwareEnumProjectNodeDiagnosisState.NotSupported
            };
            // Sorting the worst-first list by descending priority must give the same list back. So
            // priority falls strictly from Failure down to NotSupported.
            Assert.Equal(lWorstFirst, lWorstFirst.OrderByDescending(s => Manager.GetDiagnosisStatePriority(s)).ToArray());
            // A value outside the enum maps to the priority with the same number, 255.
            Assert.Equal((DiagnosisStatePriority)255, Manager.GetDiagnosisStatePriority((PACTwareEnumProjectNodeDiagnosisState)255));
        }
    }
}
