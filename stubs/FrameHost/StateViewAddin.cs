// Part of the frame host stand-in: stands in for the separate "Device state view" add-in, whose
// window is empty.
using System.Drawing;
using System.Windows.Forms;
using PWBaseAddin.BaseControls;
using PWID;
using PWID.Enumerations;
using PWID.Interfaces;
using PWUtil5;

namespace FrameHost
{
    public class StateViewAddin : IPACTwareAddinKernel
    {
        private IPACTwareUIKernel mUIKernel;

        public string Id { get { return "{C8AC2041-0BCB-4268-84CE-E226F7734521}"; } }
        public string Caption { get { return "Device state view"; } }

        public bool Initialise(IPACTwareKernel kernel, IPACTwareUIKernel uiKernel)
        {
            this.mUIKernel = uiKernel;
            return true;
        }

        public void OnMenu(IPACTwareProjectNode node)
        {
            this.mUIKernel.BeginShowWindow(clsGuid.GetGuid(), this, PACTwareEnumUserinterfaceType.Free, "");
        }

        public Control CreateControl(PACTwareEnumUserinterfaceType type, string uiTypInfo)
        {
            return new ctrlPWBaseAddinControl { Size = new Size(320, 200) };
        }
    }
}
