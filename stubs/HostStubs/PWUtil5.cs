// Stand-in for the host's utility assembly PWUtil5: registry access, ids, string splitting,
// diagnosis state texts, the command button and the message box helper. Only the members the
// add-in calls are here.
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using PWID;
using PWID.Enumerations;
using PWID.Interfaces;

namespace PWUtil5
{
    public class clsRegistry
    {
        /// <summary>
        /// Reads value name of the key key\subSection under root; defaultValue when the key or
        /// value does not exist.
        /// </summary>
        public static object GetRegValue(RegistryKey root, string key, string subSection, string name, object defaultValue)
        {
            using (RegistryKey lKey = root.OpenSubKey(KeyPath(key, subSection)))
            {
                return lKey == null ? defaultValue : lKey.GetValue(name, defaultValue);
            }
        }

        public static void SetRegValue(RegistryKey root, string key, string subSection, string name, object value)
        {
            using (RegistryKey lKey = root.CreateSubKey(KeyPath(key, subSection)))
            {
                lKey.SetValue(name, value);
            }
        }

        private static string KeyPath(string key, string subSection)
        {
            return key.TrimEnd('\\') + "\\" + subSection;
        }
    }

    public class clsGuid
    {
        public static string GetGuid()
        {
            return Guid.NewGuid().ToString("B");
        }
    }

    public class clsStringUtil
    {
        public static string NextString(ref string text, string separator, ref string token)
        {
            return PWUtil4.clsStringUtil.NextString(ref text, separator, ref token, false);
        }
    }

    public class DiagnosisInfo
    {
        /// <summary>
        /// The display text of a diagnosis state.
        /// </summary>
        public static string GetText(PACTwareEnumProjectNodeDiagnosisState state)
        {
            switch (state)
            {
                case PACTwareEnumProjectNodeDiagnosisState.Failure:
                    return "Failure";
                case PACTwareEnumProjectNodeDiagnosisState.CheckFunction:
                    return "Check function";
                case PACTwareEnumProjectNodeDiagnosisState.OutOfSpecification:
                    return "Out of specification";
                case PACTwareEnumProjectNodeDiagnosisState.MaintenanceRequired:
                    return "Maintenance required";
                case PACTwareEnumProjectNodeDiagnosisState.DiagnosisActive:
                    return "Diagnosis active";
                case PACTwareEnumProjectNodeDiagnosisState.DiagnosisPassive:
                    return "Diagnosis passive";
                default:
                    return "Not supported";
            }
        }
    }

    public class ButtonLibrary
    {
        public class CommandButton : Button
        {
        }
    }

    public class AsyncActionHelper
    {
        public static void ShowMessageBox(IPACTwareUIKernel uiKernel, IWin32Window owner, string text, string title, PACTwareEnumMessageTypes type)
        {
            MessageBox.Show(owner, text, title, MessageBoxButtons.OK,
                            type == PACTwareEnumMessageTypes.Error ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }
    }
}
