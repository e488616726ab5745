// Part of the frame host stand-in: the window the host shows an add-in's control in.
using System;
using System.Drawing;
using System.Windows.Forms;
using PWBaseAddin.BaseControls;
using PWID.Interfaces;

namespace FrameHost
{
    public class AddinWindow : Form, IPACTwareWindow
    {
        /// <summary>
        /// Sets the control's source, parent and UiTypInfo and initialises it before the window
        /// is shown.
        /// </summary>
        public AddinWindow(IPACTwareAddinKernel addin, ctrlPWBaseAddinControl control, string uiTypInfo)
        {
            this.Id = Guid.NewGuid().ToString("B");
            this.Control = control;
            this.Text = addin.Caption;
            this.Controls.Add(control);
            control.SourceObject = addin;
            control.ControlParent = this;
            control.UiTypInfo = uiTypInfo;
            control.ControlInitialise();
            if (control.Icon != null)
            {
                this.Icon = control.Icon;
            }
        }

        public string Id { get; private set; }

        /// <summary>
        /// The add-in's control this window hosts.
        /// </summary>
        public ctrlPWBaseAddinControl Control { get; private set; }

        public IPACTwareAsyncResult BeginSetCaption(string guid, string caption, Icon icon, string toolTip)
        {
            this.Text = caption;
            if (icon != null)
            {
                this.Icon = icon;
            }
            return AsyncResult.Done;
        }

        public IPACTwareAsyncResult BeginUnload(string guid)
        {
            this.Close();
            return AsyncResult.Done;
        }

        /// <summary>
        /// The control has loaded (and restored its place and size) by now: the window fits
        /// around it, and the control then follows the window's size.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            this.Control.CreateControl();
            this.ClientSize = new Size(this.Control.Right, this.Control.Bottom);
            this.Control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            base.OnLoad(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            this.Control.ControlUnload();
        }
    }
}
