// Part of the frame host stand-in: the host itself. One object is the kernel (project, diagnosis,
// user role, selected node, log and error handler), the project and the UI kernel (windows,
// add-ins, node actions, device menu) that the add-ins are given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PWBaseAddin.BaseControls;
using PWDiagnosisDeviceStateManager;
using PWID;
using PWID.Enumerations;
using PWID.EventArgs;
using PWID.Interfaces;
using PWUtil5;

namespace FrameHost
{
    public class Host : IPACTwareKernel, IPACTwareErrorHandler, IPACTwareLog, IPACTwareLog3, IPACTwareProject, IPACTwareUIKernel, IPACTwareAction
    {
        private string mProjectFile;
        private ProjectNode mRootNode;
        private NodeCollection mNodes = new NodeCollection();
        private DiagnosisService mDiagnosis = new DiagnosisService();
        private List<IPACTwareAddinKernel> mAddins = new List<IPACTwareAddinKernel>();

        public Host(string projectFile, string languageFile, bool withStateView)
        {
            this.mProjectFile = projectFile;
            this.LanguageFile = languageFile ?? "";
            this.Windows = new List<Form>();
            this.LoadProject();
            this.mAddins.Add(new AddinBase());
            if (withStateView)
            {
                this.mAddins.Add(new StateViewAddin());
            }
            foreach (IPACTwareAddinKernel lAddin in this.mAddins)
            {
                lAddin.Initialise(this, this);
            }
        }

        public event EventHandler<PACTwareEventBaseArgs> ProjectSavingEvent;
        public event EventHandler<PACTwareEventBaseArgs> ProjectClosedEvent;
        public event EventHandler<PACTwareEventBaseArgs> ProjectOpenedEvent;
        public event EventHandler<PACTwareEventBaseArgs> LanguageChangedEvent;

        /// <summary>
        /// Raised when BeginSetSelectedProjectNode changed SelectedNode.
        /// </summary>
        public event EventHandler SelectedNodeChanged;

        public IPACTwareKernel Kernel { get { return this; } }
        public IPACTwareUIKernel UIKernel { get { return this; } }
        public IList<IPACTwareAddinKernel> Addins { get { return this.mAddins; } }

        /// <summary>
        /// The open add-in windows (AddinWindow).
        /// </summary>
        public IList<Form> Windows { get; private set; }
        public ProjectNode SelectedNode { get; private set; }
        public ContextMenuStrip LastDeviceMenu { get; private set; }
        public SettingsDialog SettingsDialog { get; private set; }

        public IPACTwareProject Project { get { return this; } }
        public IPACTwareDiagnosis Diagnosis { get { return this.mDiagnosis; } }
        /// <summary>
        /// Always the administrator role in this stub, whatever user is working, whereas the real
        /// host reports the role of the current user.
        /// </summary>
        public PACTwareEnumUserRole UserRole { get { return PACTwareEnumUserRole.RoleAdministrator; } }
        public string LanguageFile { get; private set; }
        public IPACTwareProjectNode RootNode { get { return this.mRootNode; } }
        public IPACTwareProjectNodeCollection Collection { get { return this.mNodes; } }
        public IPACTwareAction Action { get { return this; } }

        public ProjectNode FindNode(string tag)
        {
            return this.mNodes.Find(n => n.Tagname == tag);
        }

        public IPACTwareProjectNode GetProjectNode(string id)
        {
            return this.mNodes.Find(n => n.id == id);
        }

        /// <summary>
        /// Opens the add-in's window as from the View menu (tag null) or from the device menu.
        /// </summary>
        public void ShowAddinWindow(string tag)
        {
            ProjectNode lNode = tag == null ? null : this.FindNode(tag);
            if (tag != null && lNode == null)
            {
                throw new ArgumentException("No node with the tag " + tag);
            }
            this.mAddins[0].OnMenu(lNode);
        }

        public void SaveProject()
        {
            if (this.mRootNode == null)
            {
                return;
            }
            this.Raise(this.ProjectSavingEvent);
            List<string> lLines = new List<string>();
            foreach (ProjectNode lNode in this.mNodes)
            {
                foreach (KeyValuePair<string, string> lData in lNode.Data)
                {
                    lLines.Add(lNode.id + "\t" + lData.Key + "\t" + lData.Value.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n"));
                }
            }
            File.WriteAllLines(this.mProjectFile + ".data", lLines);
        }

        public void CloseProject()
        {
            this.mRootNode = null;
            this.mNodes = new NodeCollection();
            this.BeginSetSelectedProjectNode(clsGuid.GetGuid(), null);
            this.Raise(this.ProjectClosedEvent);
        }

        public void OpenProject()
        {
            if (this.mRootNode != null)
            {
                this.CloseProject();
            }
            this.LoadProject();
            this.Raise(this.ProjectOpenedEvent);
        }

        /// <summary>
        /// Switches to the texts of the language file, or to the built-in texts for null.
        /// </summary>
        public void SetLanguage(string languageFile)
        {
            this.LanguageFile = languageFile ?? "";
            this.Raise(this.LanguageChangedEvent);
            foreach (AddinWindow lWindow in this.Windows)
            {
                lWindow.Control.ControlLanguage();
            }
        }

        public IPACTwareAsyncResult BeginSetSelectedProjectNode(string guid, IPACTwareProjectNode node)
        {
            this.SelectedNode = (ProjectNode)node;
            if (this.SelectedNodeChanged != null)
            {
                this.SelectedNodeChanged(this, EventArgs.Empty);
            }
            return AsyncResult.Done;
        }

        /// <summary>
        /// These log methods only write to standard error in this stub; the real host records the
        /// entries in its own log.
        /// </summary>
        public void Add(object sender, string text)
        {
            Console.Error.WriteLine("[Error] " + text);
        }

        public void Add(object sender, PACTwareEnumLogTyp typ, string text)
        {
            Console.Error.WriteLine("[" + typ + "] " + text);
        }

        public void Add(object sender, string source, PACTwareEnumLogTyp typ, string text)
        {
            Console.Error.WriteLine("[" + typ + "] " + source + ": " + text);
        }

        public IPACTwareAddinKernel GetAddin(string id)
        {
            return this.mAddins.Find(a => a.Id == id);
        }

        public IPACTwareAsyncResult DoProjectNodeAction(string guid, IPACTwareProjectNode node, PACTwareEnumUserinterfaceType type, string info)
        {
            if (type == PACTwareEnumUserinterfaceType.Settings)
            {
                this.SettingsDialog = new SettingsDialog((ProjectNode)node);
                this.SettingsDialog.Show();
            }
            return AsyncResult.Done;
        }

        /// <summary>
        /// Shows the device menu at the mouse position: Connect, Disconnect, Settings and the
        /// add-ins' entries.
        /// </summary>
        public IPACTwareAsyncResult BeginShowDeviceMenu(string guid, IPACTwareProjectNode node)
        {
            ProjectNode lNode = (ProjectNode)node;
            ContextMenuStrip lMenu = new ContextMenuStrip();

            lMenu.Items.Add("Connect", null, (s, e) => lNode.Connect()).Enabled = lNode.OnlineState != PACTwareEnumNodeOnlineState.ConnectedOnline;
            lMenu.Items.Add("Disconnect", null, (s, e) => lNode.Disconnect()).Enabled = lNode.OnlineState != PACTwareEnumNodeOnlineState.NoConnection;
            lMenu.Items.Add("Settings...", null, (s, e) => this.DoProjectNodeAction(clsGuid.GetGuid(), lNode, PACTwareEnumUserinterfaceType.Settings, ""));
            lMenu.Items.Add(new ToolStripSeparator());
            foreach (IPACTwareAddinKernel lAddin in this.mAddins)
            {
                lMenu.Items.Add(lAddin.Caption, null, (s, e) => lAddin.OnMenu(lNode));
            }
            if (this.LastDeviceMenu != null)
            {
                this.LastDeviceMenu.Dispose();
            }
            this.LastDeviceMenu = lMenu;
            lMenu.Show(Cursor.Position);
            return AsyncResult.Done;
        }

        public IPACTwareAsyncResult BeginShowWindow(string guid, IPACTwareAddinKernel addin, PACTwareEnumUserinterfaceType type, string uiTypInfo)
        {
            AddinWindow lWindow = new AddinWindow(addin, (ctrlPWBaseAddinControl)addin.CreateControl(type, uiTypInfo), uiTypInfo);
            this.Windows.Add(lWindow);
            lWindow.FormClosed += (s, e) => this.Windows.Remove(lWindow);
            lWindow.Show();
            return AsyncResult.Done;
        }

        /// <summary>
        /// Reads the project file and the persistent data beside it.
        /// </summary>
        private void LoadProject()
        {
            foreach (string lLine in File.ReadAllLines(this.mProjectFile))
            {
                if (lLine.Trim().Length > 0 && !lLine.TrimStart().StartsWith("#"))
                {
                    string[] lFields = Array.ConvertAll(lLine.Split('|'), f => f.Trim());
                    ProjectNode lNode = new ProjectNode(lFields);
                    if (lFields[1].Length == 0)
                    {
                        this.mRootNode = lNode;
                    }
                    else
                    {
                        ((ProjectNode)this.GetProjectNode(lFields[1])).AddChild(lNode);
                    }
                    this.mNodes.Add(lNode);
                }
            }
            if (File.Exists(this.mProjectFile + ".data"))
            {
                foreach (string lLine in File.ReadAllLines(this.mProjectFile + ".data"))
                {
                    string[] lFields = lLine.Split(new char[] { '\t' }, 3);
                    ProjectNode lNode = (ProjectNode)this.GetProjectNode(lFields[0]);
                    if (lNode != null)
                    {
                        lNode.Data[lFields[1]] = Regex.Replace(lFields[2], @"\\(.)", m => m.Value == "\\t" ? "\t" : m.Value == "\\r" ? "\r" : m.Value == "\\n" ? "\n" : m.Groups[1].Value);
                    }
                }
            }
        }

        private void Raise(EventHandler<PACTwareEventBaseArgs> handler)
        {
            if (handler != null)
            {
                handler(this, new PACTwareEventBaseArgs());
            }
        }
    }
}
