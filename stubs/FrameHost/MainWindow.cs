// Part of the frame host stand-in: the host's main window with its menus, the project tree and
// the selected node.
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PWID;
using PWID.Enumerations;
using PWID.Interfaces;
using PWUtil5;

namespace FrameHost
{
    public class MainWindow : Form
    {
        private Host mHost;
        private TreeView mTree = new TreeView();
        private ToolStripStatusLabel mStatus = new ToolStripStatusLabel();

        public MainWindow(Host host)
        {
            this.mHost = host;
            this.Text = "Frame host stand-in";
            this.ClientSize = new Size(400, 420);

            MenuStrip lMenu = new MenuStrip();
            ToolStripMenuItem lFile = new ToolStripMenuItem("&File");
            lFile.DropDownItems.Add("&Save", null, (s, e) => host.SaveProject());
            lFile.DropDownItems.Add("&Close", null, (s, e) => host.CloseProject());
            lFile.DropDownItems.Add("&Open", null, (s, e) => host.OpenProject());
            lFile.DropDownItems.Add("E&xit", null, (s, e) => this.Close());
            ToolStripMenuItem lView = new ToolStripMenuItem("&View");
            foreach (IPACTwareAddinKernel lAddin in host.Addins)
            {
                lView.DropDownItems.Add(lAddin.Caption, null, (s, e) => lAddin.OnMenu(null));
            }
            ToolStripMenuItem lLanguage = new ToolStripMenuItem("&Language");
            lLanguage.DropDownItems.Add("&Built-in", null, (s, e) => host.SetLanguage(null));
            string lLanguageFile = host.LanguageFile;
            if (lLanguageFile.Length > 0)
            {
                lLanguage.DropDownItems.Add(Path.GetFileName(lLanguageFile), null, (s, e) => host.SetLanguage(lLanguageFile));
            }
            lMenu.Items.AddRange(new ToolStripItem[] { lFile, lView, lLanguage });

            StatusStrip lStatusStrip = new StatusStrip();
            lStatusStrip.Items.Add(this.mStatus);
            this.mTree.Dock = DockStyle.Fill;
            this.mTree.HideSelection = false;
            this.mTree.AfterSelect += (s, e) => host.Kernel.BeginSetSelectedProjectNode(clsGuid.GetGuid(), (IPACTwareProjectNode)e.Node.Tag);
            this.mTree.NodeMouseClick += this.Tree_NodeMouseClick;
            this.mTree.NodeMouseDoubleClick += (s, e) => host.UIKernel.Action.DoProjectNodeAction(clsGuid.GetGuid(), (IPACTwareProjectNode)e.Node.Tag, PACTwareEnumUserinterfaceType.Settings, "");
            this.Controls.Add(this.mTree);
            this.Controls.Add(lStatusStrip);
            this.Controls.Add(lMenu);
            this.MainMenuStrip = lMenu;

            host.Kernel.ProjectOpenedEvent += (s, e) => this.FillTree();
            host.Kernel.ProjectClosedEvent += (s, e) => this.FillTree();
            host.SelectedNodeChanged += (s, e) => this.mStatus.Text = host.SelectedNode == null ? "" : "Selected: " + host.SelectedNode.Tagname;
            this.FillTree();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            foreach (Form lWindow in this.mHost.Windows.ToArray())
            {
                lWindow.Close();
            }
            base.OnFormClosing(e);
        }

        private void FillTree()
        {
            this.mTree.Nodes.Clear();
            if (this.mHost.Project.RootNode != null)
            {
                this.AddNode(this.mTree.Nodes, (ProjectNode)this.mHost.Project.RootNode);
            }
            this.mTree.ExpandAll();
        }

        private void AddNode(TreeNodeCollection items, ProjectNode node)
        {
            TreeNode lItem = items.Add(NodeText(node));
            lItem.Tag = node;
            node.TagnameEvent += (s, e) => lItem.Text = NodeText(node);
            node.AddressEvent += (s, e) => lItem.Text = NodeText(node);
            foreach (ProjectNode lChild in node.Childs)
            {
                this.AddNode(lItem.Nodes, lChild);
            }
        }

        private static string NodeText(ProjectNode node)
        {
            return node.Tagname + "  (" + node.Caption + (node.Address.Length > 0 ? ", address " + node.Address : "") + ")";
        }

        private void Tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                this.mTree.SelectedNode = e.Node;
                this.mHost.UIKernel.BeginShowDeviceMenu(clsGuid.GetGuid(), (IPACTwareProjectNode)e.Node.Tag);
            }
        }
    }
}
