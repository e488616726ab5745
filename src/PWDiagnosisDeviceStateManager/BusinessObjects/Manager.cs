/*
 * Wraps a device subtree of the host project in PWNode objects and keeps them as one flat list,
 * built once at construction; selection, protocol filtering, persistence and event subscriptions
 * all work through that list. The constructor subscribes the manager to each node and gathers the
 * distinct protocols of the device nodes, and Dispose removes those subscriptions. Node state
 * changes and the host's diagnosis-update notifications are passed on as DoRefreshEvent and
 * BeforeStartDiagnosisUpdateEvent. Each node's selection, and on the root also the chosen
 * protocols, is stored as a small XML fragment in the node's persistent data and read back by
 * LoadPersistentData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;
using PWID;
using PWID.Classes;

namespace PWDiagnosisDeviceStateManager.BusinessObjects
{
	public enum NodeState
	{
		INACTIVE
	}

	/// <summary>
	/// Diagnosis states in rising priority, so a larger value is the worse state.
	/// </summary>
	public enum DiagnosisStatePriority
	{
		NotSupported,
		DiagnosisPassive,
		DiagnosisActive,
		MaintenanceRequired,
		OutOfSpecification,
		CheckFunction,
		/// <summary>
		/// Because Failure has the largest value, comparing priorities with greater-than picks the
		/// worse state, e.g. Failure over MaintenanceRequired.
		/// </summary>
		Failure
	}

	/// <summary>
	/// Holds the PWNode tree of the devices shown, their selection and the protocols they use,
	/// and turns the host's node events into the refresh events of the window.
	/// </summary>
	public class Manager : IPACTwareProjectNodeEvents, IDisposable
	{
		/// <summary>
		/// isCalledByDiagnosisUpdateEvent is true only when the host reports DiagnosisUpdated, and
		/// false when a PWNode raises its own state change.
		/// </summary>
		public delegate void RefreshNecessaryHandler(PWNode n, bool isCalledByDiagnosisUpdateEvent);
		public delegate void ReselectProtocolHandler(PACTwareProtocol p);
		public delegate void BeforeStartDiagnosisUpdateDelegate(object sender, PWNode node);

		public event RefreshNecessaryHandler DoRefreshEvent;
		public event ReselectProtocolHandler ReselectProtocolEvent;
		public event BeforeStartDiagnosisUpdateDelegate BeforeStartDiagnosisUpdateEvent;

		private PWNode mRootNode;
		/// <summary>
		/// Every node of the tree in depth-first order, parent before children and the root first;
		/// it is filled only in the constructor, so nodes added to the project later are not in it.
		/// </summary>
		private List<PWNode> mNodes = new List<PWNode>();
		/// <summary>
		/// Fixed after construction; it holds one instance per protocol Id.
		/// </summary>
		private ArrayList mCollectedProtocols = new ArrayList();
		/// <summary>
		/// Replaced, not cleared, by the setter and by LoadPersistentData.
		/// </summary>
		private ArrayList mSelectedProtocols = new ArrayList();

		/// <summary>
		/// A null root stands for the root node of the host's project.
		/// </summary>
		public Manager(AddinBase addin, IPACTwareKernel kernel, IPACTwareProjectNode root)
		{
			this.mRootNode = new PWNode(root != null ? root : kernel.Project.RootNode);
			// This must come before the loop below, which walks mNodes.
			this.AddNodes(this.mRootNode);

			foreach(PWNode lNode in this.mNodes)
			{
				lNode.NodeStateChanged += new PWNode.NodeStateChangedHandler(this.Node_NodeStateChanged);
				// Both subscriptions are removed again in Dispose; until then each node refers
				// back to this manager.
				lNode.AddNodeEventSink(this);

				if(lNode.IsNodeDeviceDTM)
				{
					foreach(PACTwareProtocol lProtocol in lNode.GetUsedProtocols())
					{
						// Duplicates are dropped by Id and the first instance is kept: two devices
						// that both use a protocol with the same Id give one entry.
						if(FindProtocol(this.mCollectedProtocols, lProtocol.Id) == null)
						{
							this.mCollectedProtocols.Add(lProtocol);
						}
					}
				}
			}
		}

		public PWNode RootNode
		{
			get
			{
				return this.mRootNode;
			}
		}

		/// <summary>
		/// The distinct protocols, by Id, that the device nodes of the tree use.
		/// </summary>
		public ArrayList CollectedProtocols
		{
			get
			{
				return this.mCollectedProtocols;
			}
		}

		public ArrayList SelectedProtocols
		{
			get
			{
				return this.mSelectedProtocols;
			}
			set
			{
				this.mSelectedProtocols = value;
			}
		}

		public List<PWNode> CurrentlySelectedDeviceNodesSorted
		{
			get
			{
				// Builds a new list on each call, so the caller may sort or change it without
				// touching mNodes; nodes that are not devices are left out even when selected.
				List<PWNode> lSelected = this.mNodes.FindAll(delegate(PWNode lNode) { return lNode.IsNodeDeviceDTM && lNode.Selected; });
				lSelected.Sort(delegate(PWNode lLeft, PWNode lRight) { return lLeft.CompareTo(lRight); });
				return lSelected;
			}
		}

		public static DiagnosisStatePriority GetDiagnosisStatePriority(PACTwareEnumProjectNodeDiagnosisState state)
		{
			switch(state)
			{
				case PACTwareEnumProjectNodeDiagnosisState.Failure:
					return DiagnosisStatePriority.Failure;
				case PACTwareEnumProjectNodeDiagnosisState.CheckFunction:
					return DiagnosisStatePriority.CheckFunction;
				case PACTwareEnumProjectNodeDiagnosisState.OutOfSpecification:
					return DiagnosisStatePriority.OutOfSpecification;
				case PACTwareEnumProjectNodeDiagnosisState.MaintenanceRequired:
					return DiagnosisStatePriority.MaintenanceRequired;
				case PACTwareEnumProjectNodeDiagnosisState.DiagnosisActive:
					return DiagnosisStatePriority.DiagnosisActive;
				case PACTwareEnumProjectNodeDiagnosisState.DiagnosisPassive:
					return DiagnosisStatePriority.DiagnosisPassive;
				case PACTwareEnumProjectNodeDiagnosisState.NotSupported:
					return DiagnosisStatePriority.NotSupported;
				default:
					// A value outside the enumeration, such as PWNode's 255, passes through.
					return (DiagnosisStatePriority)state;
			}
		}

		public PWNode GetNode(string id)
		{
			// The first node whose ID matches, or null when none does.
			return this.mNodes.Find(delegate(PWNode lNode) { return lNode.ID == id; });
		}

		public void SelectAllNodes()
		{
			foreach(PWNode lNode in this.mNodes)
			{
				// This also selects nodes that are not devices, which SelectByProtocol leaves
				// unchanged.
				lNode.Selected = true;
			}
		}

		/// <summary>
		/// Selects each device node under root that uses one of the protocols and deselects the
		/// others.
		/// </summary>
		public void SelectByProtocol(ArrayList protocols, PWNode root)
		{
			List<PWNode> lNodes = new List<PWNode>();
			// The subtree is collected into its own list so that root can be any node and mNodes
			// stays unchanged.
			this.AddNodes(root, lNodes);

			foreach(PWNode lNode in lNodes)
			{
				if(lNode.IsNodeDeviceDTM)
				{
					bool lUses = false;
					foreach(PACTwareProtocol lProtocol in lNode.GetUsedProtocols())
					{
						// The flags are ORed, so one matching protocol is enough; a device with no
						// protocols, or an empty protocols list, ends up deselected.
						lUses = lUses || FindProtocol(protocols, lProtocol.Id) != null;
					}
					lNode.Selected = lUses;
				}
			}
		}

		public void SetAllNodesIsCurrentlyScannedPropertyToFalse(PWNode root)
		{
			// The recursion follows Children rather than mNodes, so it covers whatever subtree is
			// passed in.
			root.IsCurrentlyScanned = false;
			foreach(PWNode lChild in root.Children)
			{
				this.SetAllNodesIsCurrentlyScannedPropertyToFalse(lChild);
			}
		}

		/// <summary>
		/// Stores the selection of every node in its own persistent data, and the selected
		/// protocols in the root node's.
		/// </summary>
		public void SavePersistentData()
		{
			foreach(PWNode lNode in this.mNodes)
			{
				// A node that is not the root gets, for example, <DSM Selected="false" />; the
				// root also gets one Protocol child for each selected protocol.
				XElement lData = new XElement("DSM", new XAttribute("Selected", lNode.Selected));
				if(lNode == this.mRootNode)
				{
					foreach(PACTwareProtocol lProtocol in this.mSelectedProtocols)
					{
						lData.Add(new XElement("Protocol", new XAttribute("Id", lProtocol.Id)));
					}
				}
				// This overwrites whatever persistent data the node held before.
				lNode.SetPersistentData(lData.ToString());
			}
		}

		/// <summary>
		/// Restores what SavePersistentData stored; false when nothing was saved.
		/// </summary>
		public bool LoadPersistentData()
		{
			// The root's data serves as the marker that a save took place; without it no selection
			// is changed.
			if(string.IsNullOrEmpty(this.mRootNode.GetPersistentData()))
			{
				return false;
			}

			foreach(PWNode lNode in this.mNodes)
			{
				string lData = lNode.GetPersistentData();
				// A node without saved data keeps its current selection.
				if(!string.IsNullOrEmpty(lData))
				{
					// The saved data must be XML with a Selected attribute: XElement.Parse throws
					// on anything else, and the explicit bool conversion throws when the attribute
					// is missing.
					lNode.Selected = (bool)XElement.Parse(lData).Attribute("Selected");
				}
			}

			this.mSelectedProtocols = new ArrayList();
			foreach(XElement lElement in XElement.Parse(this.mRootNode.GetPersistentData()).Elements("Protocol"))
			{
				// Ids are mapped back onto the collected instances, so the restored entries are
				// the same objects as in CollectedProtocols; a saved Id that no device in the tree
				// uses any more is dropped.
				PACTwareProtocol lProtocol = FindProtocol(this.mCollectedProtocols, (string)lElement.Attribute("Id"));
				if(lProtocol != null)
				{
					this.mSelectedProtocols.Add(lProtocol);
					if(this.ReselectProtocolEvent != null)
					{
						// Raised once for each restored protocol, in saved order, after the node
						// selections have already been applied.
						this.ReselectProtocolEvent(lProtocol);
					}
				}
			}
			return true;
		}

		public void Dispose()
		{
			foreach(PWNode lNode in this.mNodes)
			{
				// Removing a new delegate instance works because delegates compare equal when
				// their target and method are the same.
				lNode.NodeStateChanged -= new PWNode.NodeStateChangedHandler(this.Node_NodeStateChanged);
				lNode.RemoveNodeEventSink(this);
			}
		}

		/// <summary>
		/// A linear search that returns the first protocol with an equal Id (ordinal string
		/// comparison), or null when there is none.
		/// </summary>
		private static PACTwareProtocol FindProtocol(ArrayList protocols, string id)
		{
			foreach(PACTwareProtocol lProtocol in protocols)
			{
				if(lProtocol.Id == id)
				{
					return lProtocol;
				}
			}
			return null;
		}

		private void AddNodes(PWNode node)
		{
			this.AddNodes(node, this.mNodes);
		}

		private void AddNodes(PWNode node, List<PWNode> nodes)
		{
			// The node is added before its children, which gives the parent-first order of mNodes.
			nodes.Add(node);
			foreach(PWNode lChild in node.Children)
			{
				this.AddNodes(lChild, nodes);
			}
		}

		private void Node_NodeStateChanged(PWNode n)
		{
			if(this.DoRefreshEvent != null)
			{
				this.DoRefreshEvent(n, false);
			}
		}

		#region IPACTwareProjectNodeEvents Members
		public void OnChangeState(IPACTwareDescriptor descriptor, PACTwareEnumNodeChangeState state)
		{
			// Nodes are matched by reference to the host's project node; events for nodes outside
			// this tree are ignored.
			PWNode lNode = this.mNodes.Find(delegate(PWNode lCandidate) { return lCandidate.ProjectNode == descriptor; });
			if(lNode == null)
			{
				return;
			}

			// Only these two change states are passed on; every other state, and any state with no
			// subscriber, is ignored.
			if(state == PACTwareEnumNodeChangeState.DiagnosisUpdateStarted && this.BeforeStartDiagnosisUpdateEvent != null)
			{
				this.BeforeStartDiagnosisUpdateEvent(this, lNode);
			}
			else if(state == PACTwareEnumNodeChangeState.DiagnosisUpdated && this.DoRefreshEvent != null)
			{
				this.DoRefreshEvent(lNode, true);
			}
		}
		public void OnCaption(IPACTwareDescriptor descriptor, string caption)
		{
			// the node's own events are handled by PWNode
		}
		public void OnIcon(IPACTwareDescriptor descriptor, Icon icon)
		{
		}
		public void OnOnlineState(IPACTwareDescriptor descriptor, PACTwareEnumNodeOnlineState state)
		{
		}
		public void OnVisible(IPACTwareDescriptor descriptor, bool visible)
		{
		}
		#endregion
	}
}
