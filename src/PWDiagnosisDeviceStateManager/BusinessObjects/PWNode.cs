/*
 * Wraps one project node from the host's project tree as a tree item for the diagnosis state
 * manager. The base constructor runs first and builds the whole child subtree from the node's
 * children. Only after that does this node keep the node and register itself for the node's
 * events. The diagnosis properties read the node's optional diagnosis interface on every access
 * and fall back to defaults when it is absent. The NodeStateChanged delegate is raised when
 * NodeState or Selected change, and when the node reports a new online state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PWID;

namespace PWDiagnosisDeviceStateManager.BusinessObjects
{
	/// <summary>
	/// Knoten im Projektbaum, der einen PACTware-Projektknoten kapselt.
	/// </summary>
	public class PWNode :  Traversable, IPACTwareDescriptor, IPACTwareProjectNodeEvents
	{
		public delegate void NodeStateChangedHandler(PWNode n);

		private IPACTwareProjectNode mProjectNode = null;
		private ArrayList m_UsedProtocols = null;
		/// <summary>
		/// Public delegate field that listeners assign; raised by the NodeState and Selected
		/// setters and by OnOnlineState, always with this node as argument.
		/// </summary>
		public NodeStateChangedHandler NodeStateChanged = null;
		/// <summary>
		/// Only stored and returned here; nothing in this class sets it from the project node.
		/// </summary>
		private  PACTwareEnumNodeOnlineState mInitialOnlineState;
		private NodeState mNodeState = NodeState.INACTIVE;
		private bool mSelected = false;
		private static int mAddressCalledCount;
		public bool NeedsAutomaticMode = false;
		/// <summary>
		/// Registering as event sink means OnOnlineState and the other event members below are
		/// called back for this node.
		/// </summary>
		public PWNode(IPACTwareProjectNode node)
			: base(node)
		{
			mProjectNode = node;
			node.AddEventSink(this);
		}
		public IPACTwareProjectNode ProjectNode
		{
			get
			{
				return mProjectNode;
			}
		}
		public bool IsNodeDeviceDTM
		{
			get
			{
				bool retval = false;
				if(this.Type == PACTwareEnumProjectNodeTyp.DevDTM)
				{
					retval = true;
					}
				return retval;
			}
		}

		public DiagnosisStatePriority DiagnosisStatePriority
		{
			get
			{
				// Computed on every read from the current DiagnosisState, so it follows the node's
				// state without caching.
				return Manager.GetDiagnosisStatePriority(this.DiagnosisState);
			}
		}
		public string DiagnosisStateText
		{
			get
			{
				string retval = "";

				// Nodes that do not implement the diagnosis interface yield an empty text rather
				// than null.
				IPACTwareProjectNodeDiagnosis pnd = mProjectNode as IPACTwareProjectNodeDiagnosis;
				if(pnd != null)
				{
					retval = pnd.StateText;
				}
				return retval;
			}
		}

		public PACTwareEnumProjectNodeDiagnosisState DiagnosisState
		{
			get
			{
				// Without the diagnosis interface, the cast value 255 is returned instead of a
				// real state.
				PACTwareEnumProjectNodeDiagnosisState retval = (PACTwareEnumProjectNodeDiagnosisState)255;

				IPACTwareProjectNodeDiagnosis pnd = mProjectNode as IPACTwareProjectNodeDiagnosis;
				if(pnd != null)
				{
					retval = pnd.State;
				}
				return retval;

			}
		}
		public DateTime DiagnosisTimeStap
		{
			get
			{
				// DateTime.MinValue marks a node without diagnosis support.
				DateTime retval = DateTime.MinValue;
				IPACTwareProjectNodeDiagnosis pnd = mProjectNode as IPACTwareProjectNodeDiagnosis;
				if(pnd != null)
				{
					retval = pnd.TimeStamp;
				}
				return retval;
			}
		}

		public Icon DiagnosisStateIcon
		{
			get
			{
				Icon retval = null;
				IPACTwareProjectNodeDiagnosis pnd = mProjectNode as IPACTwareProjectNodeDiagnosis;
				if(pnd != null)
				{
					retval = pnd.Icon;
				}
				return retval;
				
			}
		}
		public NodeState NodeState
		{
			get
			{
				return mNodeState;
			}
			set
			{
				// Assigning the current value again is a no-op and raises no event.
				if(mNodeState != value)
				{
					this.mNodeState = value;
					if(NodeStateChanged != null)
					{
						NodeStateChanged(this);
					}
				}
 			}
		}

		public PACTwareEnumNodeOnlineState InitialOnlineState 
		{
			get
			{
				return mInitialOnlineState;
			}
			set
			{
				mInitialOnlineState = value;
			}
		}

		public System.Drawing.Icon NodeIcon
		{
			get
			{
				return mProjectNode.Icon;
			}
		}

		public bool Selected
		{
			get
			{
				return mSelected;
			}
			set
			{
				// Nodes of type FDT can never become selected; for them the setter does nothing
				// and raises no event.
				if( (this.Type != PACTwareEnumProjectNodeTyp.FDT) && this.mSelected != value)
				{
					this.mSelected = value;
					if(NodeStateChanged != null)
					{
						NodeStateChanged(this);
					}
				}
			}
		}
		public string ID
		{
			get
			{
				// Assumes the project node implements IPACTwareDescriptor and returns its raw id,
				// unlike the id property below.
				IPACTwareDescriptor desc = mProjectNode as IPACTwareDescriptor;
				return desc.id;
			}

		}

		public string Tag
		{
			get
			{
				return mProjectNode.Tagname;
			}
		}
		public string Device
		{
			get
			{
				return mProjectNode.Caption;
			}
		}
		public string DeviceType
		{
			get
			{
				return mProjectNode.DeviceName;
			}
		}
		public PWID.PACTwareEnumNodeOnlineState OnlineState
		{
			get
			{
				return mProjectNode.OnlineState; 
			}
		}
		public IPACTwareProtocolCollection  RequiredProtocols
		{
			get
			{
				return mProjectNode.CatalogueObject.RequiredProtocols;
			}
		}
		public IPACTwareProtocolCollection  SupportedProtocols
		{
			get
			{
				return mProjectNode.CatalogueObject.SupportedProtocols;
			}
		}
		/// <summary>
		/// Lazily computes the protocols this node actually uses: those of its required protocols
		/// that its parent also supports. For example, required {A, B, C} and parent-supported {B,
		/// C, D} give [B, C], in the order of the required collection.
		/// </summary>
		public ArrayList GetUsedProtocols()
		{
			IPACTwareProjectNode parent = null;

			ArrayList retval = m_UsedProtocols;
			if(retval == null)
			{
				// The cache is assigned before filling, so a node without parents also caches its
				// empty list and later calls return the same instance.
				m_UsedProtocols = new ArrayList();
				retval = m_UsedProtocols;
				if( (mProjectNode.Parents != null) && (mProjectNode.Parents.Count > 0) )
				{
					IPACTwareProtocolCollection req= mProjectNode.CatalogueObject.RequiredProtocols;
					IPACTwareProtocolCollection sup= null;
					string strID="";

					// The host collections are 1-based; only the first parent is considered.
					parent = mProjectNode.Parents.Item(1);
					// An FDT parent is skipped and its own first parent supplies the supported
					// protocols.
					if(parent.Typ == PACTwareEnumProjectNodeTyp.FDT)
					{
						parent = parent.Parents.Item(1);
					}
					sup = parent.CatalogueObject.SupportedProtocols;

					for(int ridx=1; ridx<=req.Count; ridx++)
					{
						strID = req.Item(ridx).Id;
						// The inner loop breaks on the first match, so each required protocol is
						// added at most once.
						for(int sidx=1; sidx <= sup.Count; sidx++)
						{

							if(strID == sup.Item(sidx).Id)
							{
								m_UsedProtocols.Add(req.Item(ridx));
								break;
							}
						}
					}
				}
			}
			return retval;
		}
		/// <summary>
		/// The child nodes, all of them PWNode instances as Traversable creates them.
		/// </summary>
		public List<PWNode> Children
		{
			get
			{
				// A new list is built on each read; the cast relies on every child having been
				// created as a PWNode.
				List<PWNode> retval = new List<PWNode>();
				foreach(Traversable child in this.Childs)
				{
					retval.Add((PWNode)child);
				}
				return retval;
			}
		}
		public PACTwareEnumProjectNodeTyp Type
		{
			get
			{
				return mProjectNode.Typ;      
			}
		}

		public bool UseCaseSupported(PACTwareEnumDeviceUseCase useCase)
		{
			return mProjectNode.CatalogueObject.UseCaseSupported(useCase);
		}

		public string Address
		{
			get
			{
				string addr = string.Empty;
				IPACTwareProjectNode3 node = mProjectNode as IPACTwareProjectNode3;
				if (node != null)
					addr = node.Address;
				
				// A null or empty address, or a node without IPACTwareProjectNode3, all yield
				// string.Empty.
				if(!string.IsNullOrEmpty(addr))
					return addr;
				
				return string.Empty;
			}
		}
		public void AddNodeEventSink(IPACTwareProjectNodeEvents sink)
		{
			mProjectNode.AddEventSink(sink);
		}
		public void RemoveNodeEventSink(IPACTwareProjectNodeEvents sink)
		{
			mProjectNode.RemoveEventSink(sink);
		}
		public string GetPersistentData()
		{
			// Passes this node as the caller identity for the persistence call.
			return mProjectNode.GetPersistentData(this);
		}
		public bool SetPersistentData(string xmldata)
		{
			return mProjectNode.SetPersistentData(this, xmldata);
		}

		#region IPACTwareDescriptor Members
		public  string version
		{
			get
			{
				return "4.1.0.41";
			}
		}
		public  PACTwareEnumObjectTyp typ
		{
			get
			{
				return PWID.PACTwareEnumObjectTyp.Node;
			}
		}
		public  string id
		{
			get
			{
				IPACTwareDescriptor desc = mProjectNode as IPACTwareDescriptor;
				// Wraps the project node's id in descriptive text; use ID for the bare id.
				string strId = "instance of type PWDiagnosisDeviceStateManager.BusinessObjects.Node " +
								"encapsulating PACTware ProjectNode id: " +
								desc.id;
				return  strId;

			}
		}

		#endregion
		#region IPACTwareProjectNodeEvents Members
		public void OnCaption(IPACTwareDescriptor descriptor, string caption)
		{
			// no action to be performed here
		}
		public void OnChangeState(IPACTwareDescriptor descriptor, PACTwareEnumNodeChangeState state)
		{
			// no action to be performed here
		}
		public void OnIcon(IPACTwareDescriptor descriptor, Icon icon)
		{
			// no action to be performed here
		}
		public void OnOnlineState(IPACTwareDescriptor descriptor, PACTwareEnumNodeOnlineState state)
		{
			// Reference comparison, so only events about this node's own project node are handled.
			// The new state is not stored here; listeners read it live through OnlineState.
			if(descriptor == this.ProjectNode)
			{
				PWCommon.PWDebug.TraceIn();
				if(this.NodeStateChanged != null)
				{
					NodeStateChanged(this);
				}
				PWCommon.PWDebug.TraceOut();
			}
		}
		public void OnVisible(IPACTwareDescriptor descriptor, bool visible)
		{
			// no action to be performed here
		}
        #endregion

        /// <summary>
        /// Reads the tag name from the project node on every access rather than returning the name
        /// captured by the base constructor.
        /// </summary>
        public override string Name
        { 
            get 
            {
                return mProjectNode.Tagname;
            }
		}
    }
}			// end namespace
