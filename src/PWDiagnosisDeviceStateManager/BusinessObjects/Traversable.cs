/*
 * Base tree item for the device state tree. One constructor builds a root named HOST PC with a
 * PWNode for each given project node. The other names the item by a node's tag name and keeps only
 * its children that support diagnosis or are FDT nodes. Non-generic comparison orders by Name, the
 * generic one by SortIndex.
 */
using System;
using System.Collections;

namespace PWDiagnosisDeviceStateManager.BusinessObjects
{
	public class Traversable : IComparable, IComparable<Traversable>
	{
		
		public static readonly string HOST_PC_NAME = "HOST PC";
		public Traversable(ArrayList childs)
		{
			mName = HOST_PC_NAME;
			if( (childs != null) && (childs.Count > 0) )
			{
				mChilds.Clear();
				// Every list element is cast to IPACTwareProjectNode; any other element type
				// throws.
				foreach( PWID.IPACTwareProjectNode node in childs )
				{
					mChilds.Add(new BusinessObjects.PWNode(node));
				}
			}
		}
		public Traversable(PWID.IPACTwareProjectNode pn)
		{
			if(pn != null)
			{
				mName = pn.Tagname;
			}
			InitChilds(pn);
		}
		ArrayList mChilds = new ArrayList();
		public Traversable[] Childs
		{
			get
			{
				// Returns a new array, so changing it does not alter the children; use the setter
				// to replace them.
				return (Traversable[])mChilds.ToArray(typeof(Traversable));
			}
			set
			{
				mChilds.Clear();
				if(value != null)
				{
					foreach(Traversable node in value)
					{
						mChilds.Add(node);
					}
				}
			}
		}

		private string mName;
		public virtual string Name
		{
			get
			{
				return mName;
			}
		}
		private bool mIsCurrentlyScanned;
		public bool IsCurrentlyScanned
		{
			get
			{
				return mIsCurrentlyScanned;
			}
			set
			{
				mIsCurrentlyScanned=value;
				string strMsg=string.Format("Property IsCurrentlyScanned set to '{0}' for DSM node '{1}'.",
					value, this.mName);
				// Every assignment writes a debug log entry, even if the value is unchanged; this
				// requires GlobalVariables.PWLogger to be set.
				GlobalVariables.PWLogger.Add(null, null, PWID.PACTwareEnumLogTyp.Debug, strMsg);
			}
		}
		public int SortIndex { get; set; }
		private void InitChilds(PWID.IPACTwareProjectNode pn)
		{
			mChilds.Clear();
			if( (pn.Childs != null) && (pn.Childs.Count > 0) )
			{
				// Host child collections are 1-based, hence the loop from 1 to Count.
				for(int nidx=1; nidx<=pn.Childs.Count; nidx++)
				{
					PWID.IPACTwareProjectNode cld = pn.Childs.Item(nidx);

					if(cld is PWID.IPACTwareProjectNodeDiagnosis || cld.Typ == PWID.PACTwareEnumProjectNodeTyp.FDT )
					{
						mChilds.Add(new BusinessObjects.PWNode(cld));
					}


				}
			}
		}

		/// <summary>
		/// Used by ArrayList.Sort; any object that is not a Traversable compares as equal.
		/// </summary>
		public int CompareTo(object obj)
		{
			Traversable tr =obj as Traversable;
			if(tr != null)
			{
				return Name.CompareTo(tr.Name);
			}
			else
			{
				return 0;
			}
		}


		/// <summary>
		/// List&lt;Traversable&gt;.Sort prefers this overload, so it orders by SortIndex while
		/// ArrayList.Sort orders by Name.
		/// </summary>
		public int CompareTo(Traversable other)
		{
			return this.SortIndex.CompareTo(other.SortIndex);
		}
	}
}
