// Part of the frame host stand-in: a node of the host's project with its catalogue data, event
// sinks, persistent data and the diagnosis state last read from the device.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using PWDiagnosisDeviceStateManager;
using PWID;
using PWID.Classes;
using PWID.EventArgs;
using PWUtil5;

namespace FrameHost
{
    /// <summary>
    /// A 1-based list of project nodes.
    /// </summary>
    public class NodeCollection : List<ProjectNode>, IPACTwareProjectNodeCollection
    {
        public IPACTwareProjectNode Item(int index)
        {
            return this[index - 1];
        }
    }

    /// <summary>
    /// A 1-based list of protocols.
    /// </summary>
    public class ProtocolCollection : List<PACTwareProtocol>, IPACTwareProtocolCollection
    {
        public PACTwareProtocol Item(int index)
        {
            return this[index - 1];
        }
    }

    public class ProjectNode : IPACTwareProjectNode3, IPACTwareProjectNodeDiagnosis, IPACTwareDescriptor, IPACTwareCatalogueObject
    {
        private List<IPACTwareProjectNodeEvents> mSinks = new List<IPACTwareProjectNodeEvents>();
        private NodeCollection mParents = new NodeCollection();
        private NodeCollection mChilds = new NodeCollection();

        /// <summary>
        /// Builds the node from the fields of a project file line (parents and children are
        /// linked by the host).
        /// </summary>
        public ProjectNode(string[] fields)
        {
            this.id = fields[0];
            this.Typ = (PACTwareEnumProjectNodeTyp)Enum.Parse(typeof(PACTwareEnumProjectNodeTyp), fields[2]);
            this.Tagname = fields[3];
            this.Address = fields[4];
            this.Caption = fields[5];
            this.DeviceName = fields[6];
            this.RequiredProtocols = ReadProtocols(fields[7]);
            this.SupportedProtocols = ReadProtocols(fields[8]);
            this.OnlineState = (PACTwareEnumNodeOnlineState)Enum.Parse(typeof(PACTwareEnumNodeOnlineState), fields[9]);
            this.ReportedState = (PACTwareEnumProjectNodeDiagnosisState)Enum.Parse(typeof(PACTwareEnumProjectNodeDiagnosisState), fields[10]);
            this.Data = new Dictionary<string, string>();
        }

        public event EventHandler<PACTwareEventBaseArgs> TagnameEvent;
        public event EventHandler<PACTwareEventBaseArgs> AddressEvent;

        public string id { get; private set; }
        public string version { get { return "1.0"; } }
        public PACTwareEnumObjectTyp typ { get { return PACTwareEnumObjectTyp.Node; } }
        public PACTwareEnumProjectNodeTyp Typ { get; private set; }
        public PACTwareEnumProjectNodeTyp NodeTyp { get { return this.Typ; } }
        public string Tagname { get; private set; }
        public string Address { get; private set; }
        public string Caption { get; private set; }
        public string DeviceName { get; private set; }
        public PACTwareEnumNodeOnlineState OnlineState { get; private set; }
        public Icon Icon { get { return null; } }
        public IPACTwareCatalogueObject CatalogueObject { get { return this; } }
        public IPACTwareProjectNodeCollection Parents { get { return this.mParents; } }
        public IPACTwareProjectNodeCollection Childs { get { return this.mChilds; } }
        public IPACTwareProtocolCollection RequiredProtocols { get; private set; }
        public IPACTwareProtocolCollection SupportedProtocols { get; private set; }

        /// <summary>
        /// The state the device answers when it is read (from the project file).
        /// </summary>
        public PACTwareEnumProjectNodeDiagnosisState ReportedState { get; private set; }
        public PACTwareEnumProjectNodeDiagnosisState State { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public string StateText { get { return DiagnosisInfo.GetText(this.State); } }

        Icon IPACTwareProjectNodeDiagnosis.Icon
        {
            get
            {
                switch (this.State)
                {
                    case PACTwareEnumProjectNodeDiagnosisState.Failure:
                        return DiagnosisIcons.Failure;
                    case PACTwareEnumProjectNodeDiagnosisState.CheckFunction:
                        return DiagnosisIcons.CheckFunction;
                    case PACTwareEnumProjectNodeDiagnosisState.MaintenanceRequired:
                        return DiagnosisIcons.MaintenanceRequired;
                    case PACTwareEnumProjectNodeDiagnosisState.DiagnosisActive:
                        return DiagnosisIcons.DiagnosisActive;
                    case PACTwareEnumProjectNodeDiagnosisState.OutOfSpecification:
                        return DiagnosisIcons.OutOfSpecification;
                    case PACTwareEnumProjectNodeDiagnosisState.DiagnosisPassive:
                        return DiagnosisIcons.DiagnosisPassive;
                    default:
                        return DiagnosisIcons.NotSupported;
                }
            }
        }

        /// <summary>
        /// Persistent data by owner id.
        /// </summary>
        internal Dictionary<string, string> Data { get; private set; }

        public bool UseCaseSupported(PACTwareEnumDeviceUseCase useCase)
        {
            // The use case argument is ignored: a DevDTM node reports every use case as supported,
            // and any other node type reports none.
            return this.Typ == PACTwareEnumProjectNodeTyp.DevDTM;
        }

        internal void AddChild(ProjectNode child)
        {
            this.mChilds.Add(child);
            child.mParents.Add(this);
        }

        public void AddEventSink(IPACTwareProjectNodeEvents sink)
        {
            lock (this.mSinks)
            {
                this.mSinks.Add(sink);
            }
        }

        public void RemoveEventSink(IPACTwareProjectNodeEvents sink)
        {
            lock (this.mSinks)
            {
                this.mSinks.Remove(sink);
            }
        }

        public string GetPersistentData(IPACTwareDescriptor owner)
        {
            string lData;
            return this.Data.TryGetValue(owner.id, out lData) ? lData : "";
        }

        public bool SetPersistentData(IPACTwareDescriptor owner, string data)
        {
            this.Data[owner.id] = data;
            return true;
        }

        public void Connect()
        {
            this.SetOnlineState(PACTwareEnumNodeOnlineState.ConnectedOnline);
        }

        public void Disconnect()
        {
            this.SetOnlineState(PACTwareEnumNodeOnlineState.NoConnection);
        }

        public void SetTagAndAddress(string tag, string address)
        {
            if (tag != this.Tagname)
            {
                this.Tagname = tag;
                this.Raise(this.TagnameEvent);
            }
            if (address != this.Address)
            {
                this.Address = address;
                this.Raise(this.AddressEvent);
            }
        }

        /// <summary>
        /// Reads the diagnosis state from the device, telling the sinks before and after.
        /// </summary>
        internal void ReadDiagnosis()
        {
            foreach (IPACTwareProjectNodeEvents lSink in this.GetSinks())
            {
                lSink.OnChangeState(this, PACTwareEnumNodeChangeState.DiagnosisUpdateStarted);
            }
            // No device is read here: after a fixed 150 ms pause State is copied from
            // ReportedState, the value given in the project file, so repeated reads report the
            // same state until that value changes.
            Thread.Sleep(150);
            this.State = this.ReportedState;
            this.TimeStamp = DateTime.Now;
            foreach (IPACTwareProjectNodeEvents lSink in this.GetSinks())
            {
                lSink.OnChangeState(this, PACTwareEnumNodeChangeState.DiagnosisUpdated);
            }
        }

        private void SetOnlineState(PACTwareEnumNodeOnlineState state)
        {
            this.OnlineState = state;
            foreach (IPACTwareProjectNodeEvents lSink in this.GetSinks())
            {
                lSink.OnOnlineState(this, state);
            }
        }

        private IPACTwareProjectNodeEvents[] GetSinks()
        {
            lock (this.mSinks)
            {
                return this.mSinks.ToArray();
            }
        }

        private void Raise(EventHandler<PACTwareEventBaseArgs> handler)
        {
            if (handler != null)
            {
                handler(this, new PACTwareEventBaseArgs());
            }
        }

        /// <summary>
        /// "id=name" pairs separated by commas.
        /// </summary>
        private static ProtocolCollection ReadProtocols(string text)
        {
            ProtocolCollection lProtocols = new ProtocolCollection();
            foreach (string lPair in text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] lParts = lPair.Split('=');
                lProtocols.Add(new PACTwareProtocol(lParts[0].Trim(), lParts[1].Trim()));
            }
            return lProtocols;
        }
    }
}
