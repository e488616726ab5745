using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using FrameHost;
using Microsoft.Win32;
using PWDiagnosisDeviceStateManager.BusinessObjects;
using PWDiagnosisDeviceStateManager.GUI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PWDiagnosisDeviceStateManager.Tests
{
    /// <summary>
    /// The frame host stand-in on a copy of the sample project, with the add-in's window open as
    /// the host opens it. The registry is Mono's, moved to a temporary folder and emptied of the
    /// add-in's keys for each session.
    /// </summary>
    public sealed class Session : IDisposable
    {
        /// <summary>
        /// One folder per test process, shared by every Session and kept between them.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "dsm-tests-" + Guid.NewGuid().ToString("N"));

        public Host Host;
        public AddinWindow Window;
        public MainForm Form;
        public C1FlexGrid Tree;
        public C1FlexGrid Protocols;

        /// <summary>
        /// Runs once, before the first Session. From then on, every registry access in the process
        /// reads and writes the stores in Folder.
        /// </summary>
        static Session()
        {
            Directory.CreateDirectory(Folder);
            // KeyHandler is an internal type of Mono's registry, and user_store and machine_store
            // are its private static fields.
            Type lKeyHandler = typeof(Registry).Assembly.GetType("Microsoft.Win32.KeyHandler");
            foreach (string lStore in new[] { "user_store", "machine_store" })
            {
                lKeyHandler.GetField(lStore, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(Folder, lStore));
            }
        }

        public Session(string tag = null, bool withStateView = true, bool keepSettings = false)
        {
            if (!keepSettings)
            {
                // Passing false makes the delete do nothing when the key is missing, for example
                // on the first run.
                Registry.CurrentUser.DeleteSubKeyTree("Software\\PACTware", false);
                Registry.LocalMachine.DeleteSubKeyTree("Software\\PACTware", false);
                // Overwrites the copy left by the previous Session. The ".data" file beside it is
                // removed, so no saved state carries over.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.prj"), ProjectFile, true);
                File.Delete(ProjectFile + ".data");
            }
            this.Host = new Host(ProjectFile, null, withStateView);
            this.Open(tag);
        }

        public static string ProjectFile
        {
            get { return Path.Combine(Folder, "Sample.prj"); }
        }

        /// <summary>
        /// Chooses the add-in's entry in the View menu (tag null) or in the device's menu.
        /// </summary>
        public void Open(string tag)
        {
            this.Host.ShowAddinWindow(tag);
            // Last picks the newest window when the window has been opened more than once. The
            // MainForm check skips the state view's window.
            this.Window = (AddinWindow)this.Host.Windows.Last(w => w is AddinWindow && ((AddinWindow)w).Control is MainForm);
            this.Form = (MainForm)this.Window.Control;
            this.Tree = this.Get<C1FlexGrid>("gridTree");
            this.Protocols = this.Get<C1FlexGrid>("gridProtocols");
            // With no condition, Pump gives the window 100 ms to finish loading.
            Pump();
        }

        public T Get<T>(string field)
        {
            // A wrong field name makes GetField return null, so GetValue throws a
            // NullReferenceException. A wrong T gives an InvalidCastException.
            return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.Form);
        }

        public Row RowOf(string tag)
        {
            // Only device rows carry a PWNode, so the header row is skipped. First throws when no
            // row has the tag.
            return this.Tree.Rows.Cast<Row>().First(r => r.UserData is PWNode && ((PWNode)r.UserData).Name == tag);
        }

        /// <summary>
        /// The device rows' tags, top to bottom.
        /// </summary>
        public string[] Tags
        {
            get { return this.Tree.Rows.Cast<Row>().Where(r => r.UserData is PWNode).Select(r => ((PWNode)r.UserData).Name).ToArray(); }
        }

        public string[] CheckedTags
        {
            // Column 1 holds the selection check box. The order follows Tags, and RowOf reads the
            // first row with each tag.
            get { return this.Tags.Where(t => this.Tree.GetCellCheck(this.RowOf(t).Index, 1) == CheckEnum.Checked).ToArray(); }
        }

        public string[] CheckedProtocols
        {
            // Row 0 is the header; column 1 is the check box and column 2 the protocol name.
            get { return Enumerable.Range(1, this.Protocols.Rows.Count - 1).Where(i => this.Protocols.GetCellCheck(i, 1) == CheckEnum.Checked).Select(i => (string)this.Protocols[i, 2]).ToArray(); }
        }

        public static Point PointOf(C1FlexGrid grid, int row, string column)
        {
            int lCol = grid.Cols[column].Index;
            // Scans the grid row by row in steps of 4 pixels across and 2 down, and returns the
            // first point HitTest places in the cell. A 400 × 200 grid gives at most 100 × 100 =
            // 10,000 points. A cell that is not visible makes First throw.
            return Enumerable.Range(0, grid.Height / 2).SelectMany(y => Enumerable.Range(0, grid.Width / 4).Select(x => new Point(x * 4, y * 2)))
                .First(p => grid.HitTest(p).Row == row && grid.HitTest(p).Column == lCol);
        }

        public void ClickCell(C1FlexGrid grid, int row, string column, MouseButtons button = MouseButtons.Left)
        {
            Point lPoint = PointOf(grid, row, column);
            // Only a mouse-down is raised, so the grid reacts through its mouse-down handling
            // alone.
            Raise(grid, "OnMouseDown", new MouseEventArgs(button, 1, lPoint.X, lPoint.Y, 0));
            Pump();
        }

        public static void Raise(Control control, string method, System.EventArgs e)
        {
            // Invokes the control's protected On… method whose parameter type matches e. Its event
            // handlers run as they would for real input, without moving the real mouse.
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        /// <summary>
        /// Processes the window messages until the condition holds; fails after the timeout.
        /// </summary>
        public static void Pump(Func<bool> until = null, int timeoutMs = 15000)
        {
            // A condition gets the full timeout; without one, messages are pumped for 100 ms.
            DateTime lEnd = DateTime.Now.AddMilliseconds(until == null ? 100 : timeoutMs);
            while (DateTime.Now < lEnd && (until == null || !until()))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // One last DoEvents and a final check, so a condition that became true at the deadline
            // still passes.
            Application.DoEvents();
            if (until != null && !until())
            {
                throw new TimeoutException("condition not reached");
            }
        }

        /// <summary>
        /// Runs the action, which opens a modal message box, closes the box and returns its caption
        /// and text.
        /// </summary>
        public static string CloseMessageBox(Action action)
        {
            string lSeen = null;
            // A Windows Forms timer ticks on the UI thread. The modal box's own message loop keeps
            // it ticking while action() blocks.
            System.Windows.Forms.Timer lTimer = new System.Windows.Forms.Timer { Interval = 100 };
            lTimer.Tick += (s, e) =>
            {
                Form lBox = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
                if (lBox != null)
                {
                    // msgbox_text is a private field of Mono's message box form. If it is missing,
                    // only the caption is returned, followed by "|".
                    FieldInfo lText = lBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    lSeen = lBox.Text + "|" + (lText == null ? "" : lText.GetValue(lBox));
                    // The timer stops before the box closes, so only the first box is read. If the
                    // action shows no box, null is returned.
                    lTimer.Stop();
                    lBox.Close();
                }
            };
            lTimer.Start();
            action();
            lTimer.Dispose();
            return lSeen;
        }

        public void Dispose()
        {
            // Any running diagnosis update is cancelled before the windows close.
            this.Host.Kernel.Diagnosis.BeginCancelDiagnosisUpdate("");
            // The loop runs over a copy, so closing a window cannot disturb the loop, whatever it
            // does to Host.Windows.
            foreach (Form lWindow in this.Host.Windows.ToList())
            {
                lWindow.Close();
            }
            Pump();
        }
    }
}
