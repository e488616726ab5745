using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PWCommon
{
    public enum PROT
    {
        INFO,
        ERROR,
        TRACE
    }

    /// <summary>
    /// Static trace helper. The stack depth is shared across all threads and only drives
    /// indentation.
    /// </summary>
    public class PWDebug
    {
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
		internal static extern IntPtr FindWindow(int lpClassName, string lpWindowName);
        private static object m_TracObj = null;

        private static bool m_Initialized = false;
        private static int m_StackDepth = 0;
        private static string m_Name = "";
        private static PWUtil4.clsDebug m_DebugClass = null;
        private static PWID.IPACTwareErrorHandler m_PWBOError = null;
        private static PWID.IPACTwareLog m_PWBOLog = null;


        public PWDebug()
        {

        }

        public static void Dispose()
        {
            m_TracObj = null;
            m_Initialized = false;
            m_DebugClass = null;
            m_PWBOError = null;
            m_PWBOLog = null;
        }
        /// <summary>
        /// Initialisieren eines Trace-Objekts um Debug-Daten aufzuzeichnen.
        /// Falls das Objekt nicht existiert (wird im Release-Build
        /// nicht ausgeliefert) wird über die Methode KEINE
        /// Laufzeitexception erzeugt.
        /// </summary>
        public static void Initialize(PWID.IPACTwareKernel pwbo)
        {
            string strVal = "";
            System.Reflection.Assembly asm;
            // Runs once. Call Dispose to allow it to run again.
            if (m_Initialized)
                return;
            try
            {
				// If the kernel lacks either interface, both are left null together.
				m_PWBOError = (PWID.IPACTwareErrorHandler)pwbo;
				m_PWBOLog = (PWID.IPACTwareLog)pwbo;
            }
            catch
            {
                m_PWBOError = null;
                m_PWBOLog = null;
            }
            // The caller's assembly name, cut at the first comma, is used as the trace source
            // label.
            asm = System.Reflection.Assembly.GetCallingAssembly();
            m_Name = asm.FullName;
            m_Name = PWUtil4.clsStringUtil.NextString(ref m_Name, ",", ref strVal, true);
            m_DebugClass = new PWUtil4.clsDebug();
            //Trace-Objekt initialisieren und öffnen:
            //(Nur wenn Programm bereits läuft). Dadurch
            //kann für entsprechende Methoden der
            //Trace-Verlauf im Debug-Tracing-Fenster bis
            //ins Detail auswertet werden:
            if((FindWindow( 0, "SELBERO Debug Tracer")) != IntPtr.Zero)
            {
                try
                {
                    m_TracObj = Activator.CreateInstance(Type.GetTypeFromProgID("FSDebugTrace.clsDebugTrace"));
                }
                catch
                {
                }
            }
            m_Initialized = true;
        }
        /// <summary>
        /// Anzeige einer Debug-Information im Debug-Trace-Fenster (Nur im Debug-Modus)
        /// Wird nur angezeigt wenn das Trace-Objekt zuvor initialisiert wurde.
        /// </summary>
        /// <param name="typ">Typ der Protokollierung: ERROR, INFO, TRACE</param>
        /// <param name="datastr">anzuzeigende Daten (z.B. Methode.Result)</param>
        public static void ShowData(PROT typ, string datastr)
        {
            try
            {
                if (m_TracObj != null)
                {
					// The depth is padded to two digits. For example, depth 3 gives " [03] ".
					object[] t = { m_Name,
									(int)typ, " [" +
									m_StackDepth.ToString().PadLeft(2, '0') + "] " +
									datastr};
                    m_TracObj.GetType().InvokeMember("ShowData",System.Reflection.BindingFlags.DeclaredOnly |System.Reflection.BindingFlags.Instance |System.Reflection.BindingFlags.Public |System.Reflection.BindingFlags.NonPublic |System.Reflection.BindingFlags.InvokeMethod,			    null, m_TracObj, t);
                }
            }
            catch
            {
                // After any call failure the external viewer is dropped for the rest of the
                // session.
                m_TracObj = null;
            }

			if ( m_PWBOLog != null )
			{
				PWID.PACTwareEnumLogTyp logtyp;
				switch ( typ )
				{
					case PROT.ERROR:
						logtyp = PWID.PACTwareEnumLogTyp.Error;
						break;
					case PROT.TRACE:
						logtyp = PWID.PACTwareEnumLogTyp.Debug;
						break;
					default:
						logtyp = PWID.PACTwareEnumLogTyp.Info;
						break;
				}
				// Host logging happens even when the external viewer is missing.
				m_PWBOLog.Add(m_DebugClass , logtyp, datastr);
			}

        }
        /// <summary>
        /// ShowData for callers that pass a sender and the host's message type, whose values
        /// MESSAGE and Error match INFO and ERROR.
        /// </summary>
        public static void ShowData(object sender, int messageType, string datastr)
        {
            ShowData((PROT)messageType, datastr);
        }
        /// <summary>
        /// Behandlung einer Exception. Aufzeichnung in Debug-Fenster soweit initialisiert wurde.
        /// </summary>
        /// <param name="exp">Exception-Objekt zu überprüfendes Exception-Objekt</param>
        public static void ShowException(Exception exp)
        {
            try
            {
                // Frame 1 is the method that caught the exception.
                StackFrame frame = new StackFrame(1);
                System.Reflection.MethodBase method;
                bool bRet = true;
                string strVal = "";

                method = frame.GetMethod();
                for (int idx = 0; idx < m_StackDepth; idx++)
                {
                    strVal = strVal + " ";
                }
                ShowData( PROT.ERROR, strVal + "ERROR: " + exp.Message);
                if (m_PWBOError != null)
                {
                    try
                    {
                        m_PWBOError.Add(m_DebugClass, "!!!!! Unhandled PACTware Exception !!!!\r\n\r\nMETHOD: " +
                            method.ReflectedType.Name + "->" + method.Name + "\r\nERROR : " + exp.ToString());
                    }
                    catch
                    {
                        bRet = false;
                    }
                }
                else
                {
                    bRet = false;
                }
                // Falls back to a message box when there is no error handler or the handler
                // throws.
                if (!bRet)
                {
                    // The long message is the text and m_Name the caption.
                    MessageBox.Show("!!!!! Unhandled PACTware Exception !!!!\r\n\r\nMETHOD: " +
                        method.ReflectedType.Name + "->" + method.Name + "\r\nERROR : " + exp.ToString(),
                       m_Name,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Aufzeichnung des Eintritts in einen Methode. Diagnoseangabe in Debug-Fenster, tiefe Stackebene + n- Leerzeichen.
        /// </summary>
		public static void TraceIn()
		{
            try
            {
                //Eintritt in Method 
                StackFrame frame = new StackFrame(1);
                System.Reflection.MethodBase method;
                method = frame.GetMethod();
				ShowData(PROT.TRACE, "+" + method.ReflectedType.Name + "->" + method.Name + "(" + System.Threading.Thread.CurrentThread.ManagedThreadId + ")");

                // The depth increases after the entry line is logged, so the entry is shown at the
                // outer depth.
                m_StackDepth++;
            }
            catch
            {

            }
        }
        /// <summary>
        /// Aufzeichnung des Austritts von einen Methode. Diagnoseangabe in Debug-Fenster, niedrige Stackebene - 1.
        /// </summary>
        public static void TraceOut()
        {
            string methods;
            string tracestr;

            try
            {
                //Austritt aus Method 
                StackFrame frame = new StackFrame(1);
                System.Reflection.MethodBase method;
                method = frame.GetMethod();

                // The depth decreases before logging and is clamped at zero, which keeps unmatched
                // TraceOut calls harmless.
                m_StackDepth--;
                if ( m_StackDepth < 0)
                {
                    m_StackDepth = 0;
                }
				methods = method.ReflectedType.Name + "->" + method.Name + "(" + System.Threading.Thread.CurrentThread.ManagedThreadId + ")";

                tracestr = "-" + methods;
				ShowData(PROT.TRACE, tracestr);
            }
            catch
            {

            }
        }
    }
}
