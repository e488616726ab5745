using PWID;
using PWUtil4;

namespace PWDiagnosisDeviceStateManager
{
    /// <summary>
    /// Static host services shared by the plug-in. Each field stays null until it is assigned.
    /// </summary>
    sealed class GlobalVariables
    {
        /// <summary>
        /// Main Language Setting instance.
        /// </summary>
        public static PWUtil4.clsLanguage MainLanguage;
        /// <summary>
        /// Instance of IPACTwareErrorHandler which could be the PACTware BackOffice COM component or .NET Class
        /// the DLL is attached at runtime to. Set to null if not attached.
        /// </summary>
        public static IPACTwareErrorHandler PWErrorHandler;
        /// <summary>
        /// Instance of IPACTwareLog3 which could be the PACTware BackOffice COM component or .NET Class
        /// the DLL is attached at runtime to. Set to null if not attached.
        /// </summary>
        public static IPACTwareLog3 PWLogger;
        public GlobalVariables()
        {
        }
    }
}
