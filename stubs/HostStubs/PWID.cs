// Stand-in for the frame host's interface assembly PWID: the interfaces, enumerations, event
// arguments and classes through which the add-in talks to the host. The frame host stand-in
// (stubs/FrameHost) implements them. Only the members the add-in calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PWID.Classes;
using PWID.Enumerations;
using PWID.Interfaces;

namespace PWID
{
    public enum PACTwareEnumProjectNodeTyp
    {
        FDT = 0,
        ComDTM = 1,
        DevDTM = 2,
        Device = 2
    }

    /// <summary>
    /// The values are the indexes of the add-in's online state images.
    /// </summary>
    public enum PACTwareEnumNodeOnlineState
    {
        ConnectedOffline = 0,
        NoConnection = 1,
        Unknown = 2,
        ConnectedOnline = 3
    }

    public enum PACTwareEnumProjectNodeDiagnosisState
    {
        NotSupported = 0,
        DiagnosisPassive = 1,
        DiagnosisActive = 2,
        Failure = 3,
        CheckFunction = 4,
        OutOfSpecification = 5,
        MaintenanceRequired = 6
    }

    public enum PACTwareEnumLogTyp
    {
        Info,
        Error,
        Debug
    }

    public enum PACTwareEnumObjectTyp
    {
        Node
    }

    /// <summary>
    /// What a project node tells its event sinks through OnChangeState.
    /// </summary>
    public enum PACTwareEnumNodeChangeState
    {
        DiagnosisUpdateStarted,
        DiagnosisUpdated
    }

    public enum PACTwareEnumDeviceUseCase
    {
        Diagnosis
    }

    public interface IPACTwareDescriptor
    {
        string version { get; }
        PACTwareEnumObjectTyp typ { get; }
        string id { get; }
    }

    public interface IPACTwareProjectNodeEvents
    {
        void OnCaption(IPACTwareDescriptor descriptor, string caption);
        void OnChangeState(IPACTwareDescriptor descriptor, PACTwareEnumNodeChangeState state);
        void OnIcon(IPACTwareDescriptor descriptor, Icon icon);
        void OnOnlineState(IPACTwareDescriptor descriptor, PACTwareEnumNodeOnlineState state);
        void OnVisible(IPACTwareDescriptor descriptor, bool visible);
    }

    /// <summary>
    /// A 1-based collection of project nodes.
    /// </summary>
    public interface IPACTwareProjectNodeCollection : IEnumerable
    {
        int Count { get; }
        IPACTwareProjectNode Item(int index);
    }

    /// <summary>
    /// A 1-based collection of protocols.
    /// </summary>
    public interface IPACTwareProtocolCollection
    {
        int Count { get; }
        PACTwareProtocol Item(int index);
    }

    public interface IPACTwareCatalogueObject
    {
        IPACTwareProtocolCollection RequiredProtocols { get; }
        IPACTwareProtocolCollection SupportedProtocols { get; }
        bool UseCaseSupported(PACTwareEnumDeviceUseCase useCase);
    }

    public interface IPACTwareProjectNode
    {
        PACTwareEnumProjectNodeTyp Typ { get; }
        PACTwareEnumProjectNodeTyp NodeTyp { get; }
        string Tagname { get; }
        string Address { get; }
        string Caption { get; }
        string DeviceName { get; }
        PACTwareEnumNodeOnlineState OnlineState { get; }
        Icon Icon { get; }
        IPACTwareCatalogueObject CatalogueObject { get; }
        IPACTwareProjectNodeCollection Parents { get; }
        IPACTwareProjectNodeCollection Childs { get; }
        event EventHandler<PWID.EventArgs.PACTwareEventBaseArgs> TagnameEvent;
        event EventHandler<PWID.EventArgs.PACTwareEventBaseArgs> AddressEvent;
        void AddEventSink(IPACTwareProjectNodeEvents sink);
        void RemoveEventSink(IPACTwareProjectNodeEvents sink);
        string GetPersistentData(IPACTwareDescriptor owner);
        bool SetPersistentData(IPACTwareDescriptor owner, string data);
    }

    /// <summary>
    /// The newer project node interface, which is where the older code reads the address from.
    /// </summary>
    public interface IPACTwareProjectNode3 : IPACTwareProjectNode
    {
    }

    public interface IPACTwareProjectNodeDiagnosis
    {
        PACTwareEnumProjectNodeDiagnosisState State { get; }
        string StateText { get; }
        DateTime TimeStamp { get; }
        Icon Icon { get; }
    }

    public interface IPACTwareErrorHandler
    {
        void Add(object sender, string text);
    }

    public interface IPACTwareLog
    {
        void Add(object sender, PACTwareEnumLogTyp typ, string text);
    }

    public interface IPACTwareLog3
    {
        void Add(object sender, string source, PACTwareEnumLogTyp typ, string text);
    }

    public interface IPACTwareKernel
    {
        IPACTwareProject Project { get; }
        IPACTwareDiagnosis Diagnosis { get; }
        PACTwareEnumUserRole UserRole { get; }
        /// <summary>
        /// The language file the host's texts come from; empty for the built-in texts.
        /// </summary>
        string LanguageFile { get; }
        event EventHandler<PWID.EventArgs.PACTwareEventBaseArgs> ProjectSavingEvent;
        event EventHandler<PWID.EventArgs.PACTwareEventBaseArgs> ProjectClosedEvent;
        event EventHandler<PWID.EventArgs.PACTwareEventBaseArgs> ProjectOpenedEvent;
        event EventHandler<PWID.EventArgs.PACTwareEventBaseArgs> LanguageChangedEvent;
        IPACTwareAsyncResult BeginSetSelectedProjectNode(string guid, IPACTwareProjectNode node);
    }
}

namespace PWID.Interfaces
{
    public interface IPACTwareAsyncResult
    {
        bool IsCompleted { get; }
    }

    public interface IPACTwareProject
    {
        IPACTwareProjectNode RootNode { get; }
        IPACTwareProjectNodeCollection Collection { get; }
        IPACTwareProjectNode GetProjectNode(string id);
    }

    public interface IPACTwareDiagnosis
    {
        /// <summary>
        /// Raised when a diagnosis update ends, done or cancelled.
        /// </summary>
        event EventHandler<PWID.EventArgs.PACTwareEventActionDiagnosisUpdateArgs> DiagnosisUpdateEvent;
        event EventHandler<PWID.EventArgs.PACTwareEventActionUpdateCyleFinishArgs> DiagnosisUpdateCycleFinishedEvent;
        /// <summary>
        /// Returns null while another update is still running.
        /// </summary>
        IPACTwareAsyncResult BeginDiagnosisUpdate(string guid, IList<IPACTwareProjectNode> nodes, bool cyclic, int cycleTime);
        IPACTwareAsyncResult BeginCancelDiagnosisUpdate(string guid);
    }

    public interface IPACTwareAction
    {
        IPACTwareAsyncResult DoProjectNodeAction(string guid, IPACTwareProjectNode node, PACTwareEnumUserinterfaceType type, string info);
    }

    /// <summary>
    /// The window the host shows an add-in's control in.
    /// </summary>
    public interface IPACTwareWindow
    {
        string Id { get; }
        IPACTwareAsyncResult BeginSetCaption(string guid, string caption, Icon icon, string toolTip);
        IPACTwareAsyncResult BeginUnload(string guid);
    }

    /// <summary>
    /// An add-in as the host loads it.
    /// </summary>
    public interface IPACTwareAddinKernel
    {
        string Id { get; }
        /// <summary>
        /// The text of the add-in's entry in the host's View menu and device menu.
        /// </summary>
        string Caption { get; }
        bool Initialise(IPACTwareKernel kernel, IPACTwareUIKernel uiKernel);
        /// <summary>
        /// The host's View menu (node null) or device menu (the node) chose the add-in's entry.
        /// </summary>
        void OnMenu(IPACTwareProjectNode node);
        /// <summary>
        /// Creates the control of a window the add-in asked for with BeginShowWindow.
        /// </summary>
        System.Windows.Forms.Control CreateControl(PACTwareEnumUserinterfaceType type, string uiTypInfo);
    }

    public interface IPACTwareUIKernel
    {
        IPACTwareAction Action { get; }
        IPACTwareAddinKernel GetAddin(string id);
        IPACTwareAsyncResult BeginShowDeviceMenu(string guid, IPACTwareProjectNode node);
        IPACTwareAsyncResult BeginShowWindow(string guid, IPACTwareAddinKernel addin, PACTwareEnumUserinterfaceType type, string uiTypInfo);
    }
}

namespace PWID.Enumerations
{
    public enum PACTwareEnumUserRole
    {
        RoleOperator,
        RoleMaintenance,
        RoleEngineer,
        RoleAdministrator,
        RoleSystemManager
    }

    public enum PACTwareEnumUserinterfaceType
    {
        Free,
        Settings
    }

    public enum PACTwareEnumMessageTypes
    {
        MESSAGE = 0,
        Error = 1
    }
}

namespace PWID.EventArgs
{
    public class PACTwareEventBaseArgs : System.EventArgs
    {
    }

    public class PACTwareEventActionDiagnosisUpdateArgs : PACTwareEventBaseArgs
    {
    }

    public class PACTwareEventActionUpdateCyleFinishArgs : PACTwareEventBaseArgs
    {
        public PACTwareEventActionUpdateCyleFinishArgs(int cycleTimeReallyRequired)
        {
            this.CycleTimeReallyRequired = cycleTimeReallyRequired;
        }

        /// <summary>
        /// The duration of the finished pass in milliseconds.
        /// </summary>
        public int CycleTimeReallyRequired { get; private set; }
    }
}

namespace PWID.Classes
{
    public class PACTwareProtocol
    {
        public PACTwareProtocol(string id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
    }
}
