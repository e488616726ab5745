/*
 * Supplies the status icons for the diagnosis states. Each icon is loaded from an embedded
 * resource in this assembly on first access and kept in a static field. Every later access returns
 * that same instance, so all callers share one icon per state. The Icon(Type, string) constructor
 * finds the resource by prefixing the file name with the namespace of DiagnosisIcons.
 */
using System.Drawing;

namespace PWDiagnosisDeviceStateManager
{
	public static class DiagnosisIcons
	{
        /// <summary>
        /// Each field stays null until its property is first read.
        /// </summary>
        private static Icon mFailure;
        private static Icon mCheckFunction;
        private static Icon mMaintenanceRequired;
        private static Icon mNotSupported;
        private static Icon mDiagnosisActive;
        private static Icon mOutOfSpecification;
        private static Icon mDiagnosisPassive;

        public static Icon Failure
        {
            get
            {
                if (mFailure == null)
                {
                    // Resolves to the manifest resource named after the DiagnosisIcons namespace
                    // plus this file name; a missing resource makes the constructor throw.
                    mFailure = new Icon(typeof(DiagnosisIcons), "status_critic.ico");
                }
                return mFailure;
            }
        }
        public static Icon CheckFunction
        {
            get
            {
                if (mCheckFunction == null)
                {
                    mCheckFunction = new Icon(typeof(DiagnosisIcons), "status_funct.ico");
                }
                return mCheckFunction;
            }
        }
        public static Icon MaintenanceRequired
        {
            get
            {
                if (mMaintenanceRequired == null)
                {
                    mMaintenanceRequired = new Icon(typeof(DiagnosisIcons), "status_maint.ico");
                }
                return mMaintenanceRequired;
            }
        }
        public static Icon NotSupported
        {
            get
            {
                if (mNotSupported == null)
                {
                    // NotSupported is backed by status_none.ico; the mapping of states to file
                    // names is set only by these properties.
                    mNotSupported = new Icon(typeof(DiagnosisIcons), "status_none.ico");
                }
                return mNotSupported;
            }
        }
        public static Icon DiagnosisActive
        {
            get
            {
                if (mDiagnosisActive == null)
                {
                    mDiagnosisActive = new Icon(typeof(DiagnosisIcons), "status_ok.ico");
                }
                return mDiagnosisActive;
            }
        }
        public static Icon OutOfSpecification
        {
            get
            {
                if (mOutOfSpecification == null)
                {
                    mOutOfSpecification = new Icon(typeof(DiagnosisIcons), "status_out_of_spec.ico");
                }
                return mOutOfSpecification;
            }
        }
        public static Icon DiagnosisPassive
        {
            get
            {
                if (mDiagnosisPassive == null)
                {
                    // The same lazy pattern as the properties above: the resource is loaded once,
                    // then shared.
                    mDiagnosisPassive = new Icon(typeof(DiagnosisIcons), "status_passiv.ico");
                }
                return mDiagnosisPassive;
            }
        }
    }
}
