using System;
using System.Windows.Forms;
using PWCommon;
using PWDiagnosisDeviceStateManager.GUI;
using PWID;
using PWID.Enumerations;
using PWID.EventArgs;
using PWID.Interfaces;
using PWUtil4;
using PWUtil5;

namespace PWDiagnosisDeviceStateManager
{
    /// <summary>
    /// The add-in as the host loads it: opens the device state manager window from the host's
    /// View menu or for a device, and hands the host's project and language events to it.
    /// </summary>
    public class AddinBase : IPACTwareAddinKernel
    {
        private const string VIEW_MENU_UI_TYP_INFO = "###PWDIAGNOSTICSCANPLUGINLOADVIAVIEMENU###";

        private MainForm mMainForm = null;

        public string Id
        {
            get
            {
                return "{90466FF6-06FC-4594-A9F2-7031560E49A3}";
            }
        }

        public string Caption
        {
            get
            {
                return "Device State Manager";
            }
        }

        public IPACTwareKernel PWBO { get; private set; }

        public IPACTwareUIKernel UIKernel { get; private set; }

        public clsLanguage MainLanguage
        {
            get
            {
                return GlobalVariables.MainLanguage;
            }
        }

        /// <summary>
        /// The device the window was opened for; null when it was opened from the View menu.
        /// </summary>
        public IPACTwareProjectNode RootNode { get; set; }

        /// <summary>
        /// The id of the open window; empty while no window is open.
        /// </summary>
        public string DeviceStateManagerWndId { get; set; }

        public bool Initialise(IPACTwareKernel kernel, IPACTwareUIKernel uiKernel)
        {
            this.PWBO = kernel;
            this.UIKernel = uiKernel;

            GlobalVariables.MainLanguage = new clsLanguage(kernel.LanguageFile);
            GlobalVariables.PWLogger = kernel as IPACTwareLog3;
            GlobalVariables.PWErrorHandler = kernel as IPACTwareErrorHandler;
            try
            {
                PWDebug.Initialize(kernel);
            }
            catch(Exception)
            {
                // The search for the external trace viewer needs user32, which is not everywhere.
            }

            kernel.ProjectSavingEvent += new EventHandler<PACTwareEventBaseArgs>(this.Kernel_ProjectSavingEvent);
            kernel.ProjectClosedEvent += new EventHandler<PACTwareEventBaseArgs>(this.Kernel_ProjectClosedEvent);
            kernel.ProjectOpenedEvent += new EventHandler<PACTwareEventBaseArgs>(this.Kernel_ProjectOpenedEvent);
            kernel.LanguageChangedEvent += new EventHandler<PACTwareEventBaseArgs>(this.Kernel_LanguageChangedEvent);
            return true;
        }

        /// <summary>
        /// Opens the window from the View menu (node null) or for a device. A device chosen while
        /// the window is open rebuilds the window for that device and selects it.
        /// </summary>
        public void OnMenu(IPACTwareProjectNode node)
        {
            if(this.IsWindowOpen)
            {
                if(node != null)
                {
                    this.RootNode = node;
                    this.mMainForm.RebuildNodesAndGrids(((IPACTwareDescriptor)node).id);
                }
                return;
            }

            this.RootNode = node;
            this.UIKernel.BeginShowWindow(clsGuid.GetGuid(), this, PACTwareEnumUserinterfaceType.Free, node == null ? VIEW_MENU_UI_TYP_INFO : string.Empty);
        }

        public Control CreateControl(PACTwareEnumUserinterfaceType type, string uiTypInfo)
        {
            this.mMainForm = new MainForm();
            return this.mMainForm;
        }

        private bool IsWindowOpen
        {
            get
            {
                return this.mMainForm != null && !string.IsNullOrEmpty(this.DeviceStateManagerWndId);
            }
        }

        private void Kernel_ProjectSavingEvent(object sender, PACTwareEventBaseArgs e)
        {
            if(this.IsWindowOpen)
            {
                this.mMainForm.SavePersistentData();
            }
        }

        private void Kernel_ProjectClosedEvent(object sender, PACTwareEventBaseArgs e)
        {
            if(this.IsWindowOpen)
            {
                this.mMainForm.Reset();
            }
        }

        private void Kernel_ProjectOpenedEvent(object sender, PACTwareEventBaseArgs e)
        {
            if(this.IsWindowOpen)
            {
                // The device the window shows is looked up again in the newly opened project.
                if(this.RootNode != null)
                {
                    this.RootNode = this.PWBO.Project.GetProjectNode(((IPACTwareDescriptor)this.RootNode).id);
                }
                this.mMainForm.RebuildNodesAndGrids();
            }
        }

        private void Kernel_LanguageChangedEvent(object sender, PACTwareEventBaseArgs e)
        {
            GlobalVariables.MainLanguage = new clsLanguage(this.PWBO.LanguageFile);
        }
    }
}
