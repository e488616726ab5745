// Part of the frame host stand-in: the Settings action of a project node, a small dialog that
// changes the node's tag and address.
using System.Drawing;
using System.Windows.Forms;

namespace FrameHost
{
    public class SettingsDialog : Form
    {
        private ProjectNode mNode;
        private TextBox mTag = new TextBox();
        private TextBox mAddress = new TextBox();

        public SettingsDialog(ProjectNode node)
        {
            this.mNode = node;
            this.Text = "Settings - " + node.Tagname;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ClientSize = new Size(260, 104);
            this.AddField("Tag", this.mTag, node.Tagname, 12);
            this.AddField("Address", this.mAddress, node.Address, 40);
            Button lOk = new Button { Text = "OK", Location = new Point(92, 72) };
            lOk.Click += (s, e) => this.Accept();
            Button lCancel = new Button { Text = "Cancel", Location = new Point(173, 72) };
            lCancel.Click += (s, e) => this.Close();
            this.Controls.Add(lOk);
            this.Controls.Add(lCancel);
            this.AcceptButton = lOk;
            this.CancelButton = lCancel;
        }

        public string TagText
        {
            get { return this.mTag.Text; }
            set { this.mTag.Text = value; }
        }

        public string AddressText
        {
            get { return this.mAddress.Text; }
            set { this.mAddress.Text = value; }
        }

        /// <summary>
        /// What OK does: sets the node's tag and address and closes the dialog.
        /// </summary>
        public void Accept()
        {
            this.mNode.SetTagAndAddress(this.TagText, this.AddressText);
            this.Close();
        }

        private void AddField(string caption, TextBox box, string text, int y)
        {
            this.Controls.Add(new Label { Text = caption, Location = new Point(12, y + 3), AutoSize = true });
            box.Text = text;
            box.Location = new Point(80, y);
            box.Width = 168;
            this.Controls.Add(box);
        }
    }
}
