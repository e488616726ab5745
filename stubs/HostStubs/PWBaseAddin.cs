// Stand-in for the host's base control assembly PWBaseAddin: the control every add-in window
// derives from. The host sets its source, parent and UiTypInfo and calls its hooks.
using System.Drawing;
using System.Windows.Forms;
using PWID.Interfaces;

namespace PWBaseAddin.BaseControls
{
    public class ctrlPWBaseAddinControl : UserControl
    {
        /// <summary>
        /// The add-in that asked for the window.
        /// </summary>
        public object SourceObject { get; set; }

        public IPACTwareWindow ControlParent { get; set; }

        /// <summary>
        /// The text the add-in passed when it asked the host for the window.
        /// </summary>
        public string UiTypInfo { get; set; }

        public Icon Icon { get; set; }

        public string DescriptorId { get; private set; }

        public void SetPACTwareDescriptor(string id, string version)
        {
            this.DescriptorId = id;
        }

        /// <summary>
        /// Called by the host before the window is shown.
        /// </summary>
        public bool ControlInitialise()
        {
            return this.OnControlInitialise();
        }

        /// <summary>
        /// Called by the host when the window closes.
        /// </summary>
        public bool ControlUnload()
        {
            return this.OnControlUnload();
        }

        /// <summary>
        /// Called by the host when its language changes.
        /// </summary>
        public void ControlLanguage()
        {
            this.OnLanguage();
        }

        protected virtual bool OnControlInitialise()
        {
            return true;
        }

        protected virtual bool OnControlUnload()
        {
            return true;
        }

        protected virtual void OnLanguage()
        {
        }
    }
}
