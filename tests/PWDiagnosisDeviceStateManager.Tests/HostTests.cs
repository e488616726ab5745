/*
 * xUnit tests that drive the add-in's main window through a Session and check how it works with
 * the frame host: selecting the host's node by clicking, renaming through the settings dialog,
 * connecting from the device menu, tooltips, opening the state view, switching the language, and
 * where traces and errors go. Each test opens its own Session in a using block. Disposing the
 * Session cancels the diagnosis update and closes every window. The steps send mouse events
 * straight to the grid, then wait in Session.Pump until the window has handled them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PWCommon;
using PWID;
using Xunit;

namespace PWDiagnosisDeviceStateManager.Tests
{
    public class HostTests
    {
        [Fact]
        public void ALeftClickOnADeviceMakesItTheHostsSelectedNodeAndAHeaderClickClearsIt()
        {
            using (Session lSession = new Session())
            {
                // A left mouse-down on a device's NAME cell is enough; ClickCell sends no mouse-up
                // or click.
                lSession.ClickCell(lSession.Tree, lSession.RowOf("LT-202").Index, "NAME");
                Assert.Equal("LT-202", lSession.Host.SelectedNode.Tagname);

                // Row 0 is the grid's header row and holds no device, so clicking it leaves the
                // host with no selected node.
                lSession.ClickCell(lSession.Tree, 0, "STATUS");
                Assert.Null(lSession.Host.SelectedNode);
            }
        }

        [Fact]
        public void ARenameThroughTheSettingsActionShowsInTheRow()
        {
            using (Session lSession = new Session())
            {
                lSession.ClickCell(lSession.Tree, lSession.RowOf("TT-102").Index, "NAME");
                // A double click on the already selected row opens the host's settings dialog. The
                // dialog is not there at once, so Pump waits for it and throws a TimeoutException
                // after 15 seconds.
                Session.Raise(lSession.Tree, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
                Session.Pump(() => lSession.Host.SettingsDialog != null);

                lSession.Host.SettingsDialog.TagText = "TT-902";
                lSession.Host.SettingsDialog.AddressText = "7";
                lSession.Host.SettingsDialog.Accept();

                // The row is looked up again by its new tag, so the test also shows that the row's
                // node name was updated, not only the cell.
                Assert.Equal("TT-902", lSession.Tree[lSession.RowOf("TT-902").Index, "NAME"]);
                Assert.Equal("7", lSession.Tree[lSession.RowOf("TT-902").Index, "ADDRESS"]);
                // ADDRESS keeps the typed text "7", while ADDRESS_SORT holds it as the integer 7.
                Assert.Equal(7, lSession.Tree[lSession.RowOf("TT-902").Index, "ADDRESS_SORT"]);
            }
        }

        [Fact]
        public void ConnectAndDisconnectFromTheDeviceMenuChangeTheRowsOnlineState()
        {
            using (Session lSession = new Session())
            {
                int lRow = lSession.RowOf("TT-102").Index;
                // A right click on the row makes the host build its device menu. The test then
                // finds the menu item by its text and clicks it.
                lSession.ClickCell(lSession.Tree, lRow, "NAME", MouseButtons.Right);
                lSession.Host.LastDeviceMenu.Items.Cast<ToolStripItem>().First(i => i.Text == "Connect").PerformClick();
                Session.Pump();
                // The row's style name follows the online state: ONLINE while connected, NORMAL
                // after disconnecting. ONLINESTATE_SORT holds the enum's integer value.
                Assert.Equal("ONLINE", lSession.Tree.Rows[lRow].Style.Name);
                Assert.Equal((int)PACTwareEnumNodeOnlineState.ConnectedOnline, lSession.Tree[lRow, "ONLINESTATE_SORT"]);

                lSession.ClickCell(lSession.Tree, lRow, "NAME", MouseButtons.Right);
                lSession.Host.LastDeviceMenu.Items.Cast<ToolStripItem>().First(i => i.Text == "Disconnect").PerformClick();
                Session.Pump();
                Assert.Equal("NORMAL", lSession.Tree.Rows[lRow].Style.Name);
                Assert.Equal((int)PACTwareEnumNodeOnlineState.NoConnection, lSession.Tree[lRow, "ONLINESTATE_SORT"]);
            }
        }

        [Fact]
        public void TooltipsShowTheStateTheCaptionOrTheColumnCaption()
        {
            using (Session lSession = new Session())
            {
                // mToolTip is a private field of the form, read by reflection.
                ToolTip lToolTip = lSession.Get<ToolTip>("mToolTip");
                // Moves the mouse to the middle point PointOf finds for the cell, then reads the
                // tooltip the window has set on the grid.
                Func<int, string, string> lTipAt = (row, column) =>
                {
                    Point lPoint = Session.PointOf(lSession.Tree, row, column);
                    Session.Raise(lSession.Tree, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, lPoint.X, lPoint.Y, 0));
                    return lToolTip.GetToolTip(lSession.Tree);
                };

                // Before any read, the STATUS cell's tip is the state text for a state that has
                // not been read.
                Assert.Equal("Not supported", lTipAt(lSession.RowOf("TT-102").Index, "STATUS"));
                Assert.Equal("Temperature transmitter", lTipAt(lSession.RowOf("TT-102").Index, "DEVICETYPE"));
                // On the header row, the tip is the column's caption.
                Assert.Equal("Address", lTipAt(0, "ADDRESS"));
            }
        }

        [Fact]
        public void TheStateViewButtonFollowsTheHostsAddins()
        {
            using (Session lSession = new Session())
            {
                Button lButton = lSession.Get<Button>("bCloseShowStateView");
                Assert.True(lButton.Enabled);

                lButton.PerformClick();
                // The click adds a host window whose control is not the main form. In this setup
                // that is the state view.
                Assert.Contains(lSession.Host.Windows, w => ((FrameHost.AddinWindow)w).Control.GetType() != lSession.Form.GetType());
            }
            // The first Session is already disposed here, so the second one starts from a freshly
            // copied project and emptied registry keys.
            using (Session lWithout = new Session(withStateView: false))
            {
                Assert.False(lWithout.Get<Button>("bCloseShowStateView").Enabled);
            }
        }

        [Fact]
        public void ALanguageChangeReappliesTheWindowsTexts()
        {
            using (Session lSession = new Session())
            {
                string lFile = Path.Combine(Session.Folder, "test.lang");
                // The language file uses the form's field names as items under the [MainForm]
                // group.
                File.WriteAllLines(lFile, new[] { "[MainForm]", "bSelectAll=alle", "groupBoxTreeDisplay=Struktur" });

                lSession.Host.SetLanguage(lFile);

                Assert.Equal("alle", lSession.Get<Button>("bSelectAll").Text);
                Assert.Equal("Struktur", lSession.Get<GroupBox>("groupBoxTreeDisplay").Text);
            }
        }

        [Fact]
        public void TracesAndErrorsGoToTheHostsLogAndErrorHandlerElseToAMessageBox()
        {
            using (Session lSession = new Session())
            {
                StringWriter lLog = new StringWriter();
                // Console.Error is swapped for a StringWriter to catch what the host's log and
                // error handlers write. It is put back before the asserts run.
                TextWriter lError = Console.Error;
                Console.SetError(lLog);
                PWDebug.TraceIn();
                PWDebug.ShowException(new InvalidOperationException("boom"));
                Console.SetError(lError);

                // The trace entry is "+" followed by the calling class and method, joined by "->".
                Assert.Contains("[Debug] +HostTests->TracesAndErrorsGoToTheHostsLogAndErrorHandlerElseToAMessageBox", lLog.ToString());
                Assert.Contains("[Error] !!!!! Unhandled PACTware Exception", lLog.ToString());

                // After Initialize(null) has thrown, ShowException shows a message box instead.
                // The box's caption is the test assembly's name.
                Assert.ThrowsAny<Exception>(() => PWDebug.Initialize(null));
                string lBox = Session.CloseMessageBox(() => PWDebug.ShowException(new InvalidOperationException("boom")));
                Assert.StartsWith("PWDiagnosisDeviceStateManager.Tests|!!!!! Unhandled PACTware Exception", lBox);
            }
        }
    }
}
