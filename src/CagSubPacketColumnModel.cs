/*
 * Holds the ordered list of sub-packet columns for one protocol. The list is filled from the
 * protocol's defaults, from XML, or by deep copy from another model, and it is written back as a
 * SubColumnArrayList element. ShallowAssignment copies the columns and then sends
 * SagSubPacketColumnsChanged to observers.
 */
using System.Collections;
using System.Diagnostics;

using System.Xml;

using Agilent.BRARENIA.SPT.Tools;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	public class CagSubPacketColumnModel : CagPersistableModelBase
	{
		private ArrayList m_ColumnList;

		private string m_protocolName;

		public CagSubPacketColumnModel() 
		{
			Initialize();
		}

		public CagSubPacketColumnModel(string strInternalModelName, string protocolName) : base(strInternalModelName) 
		{
			// The protocol name must be set before Initialize, because DefaultColumns loads the
			// defaults for that protocol.
			this.m_protocolName = protocolName;
			Initialize();
		}
		public CagSubPacketColumnModel(string strInternalModelName, string protocolName, XmlNode CagSubColumnNode) : base(strInternalModelName) 
		{
			this.m_protocolName = protocolName;
			Initialize(CagSubColumnNode);
		}


		public CagSubPacketColumnModel(CagSubPacketColumnModel rhs) : base(rhs) 
		{
			Copy(rhs);
		}

		public void Copy(CagSubPacketColumnModel rhs)
		{
			//Make a copy of the ColumnList array, but make copies
			//of the Column objects stored within the array, rather than
			//just having them refer to the same objects.
			this.m_ColumnList = new ArrayList();
			for(int i = 0; i < rhs.m_ColumnList.Count; i ++)
			{
				this.m_ColumnList.Add(new CagSubColumn(rhs.m_ColumnList[i] as CagSubColumn));
			}
			this.m_protocolName = rhs.m_protocolName;			
		}

		public void ShallowAssignment(CagSubPacketColumnModel lhs, CagSubPacketColumnModel rhs)
		{
			Debug.Assert(lhs != null && rhs != null);
			// Self-assignment must be skipped: Copy replaces the list before reading rhs's list,
			// so copying an object onto itself would empty it.
			if(lhs != rhs)
			{
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
				UpdateObservers(this, new SagSubPacketColumnsChanged());
			}
		}
		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			// With `as`, a model of another type becomes null, and only the debug assert catches
			// it.
			CagSubPacketColumnModel left = lhs as CagSubPacketColumnModel;
			CagSubPacketColumnModel right = rhs as CagSubPacketColumnModel;

			Debug.Assert(left != null && right != null);
			if(left != right)
			{
				left.Copy(right);
				base.ShallowAssignment(left, right);
				UpdateObservers(this, new SagSubPacketColumnsChanged());
			}
		}

		public override CagModelBase PolymorphicClone(bool bCopyModelData)
		{
			if(bCopyModelData)
				return new CagSubPacketColumnModel(this);
			// Without data, this returns a fresh model with the same name and protocol, filled
			// with that protocol's default columns.
			return new CagSubPacketColumnModel(m_strInternalModelName,m_protocolName);
		}

		public string ProtocolName
		{
			get
			{
				return m_protocolName;
			}
		}

		protected void Initialize()
		{
			m_ColumnList = new ArrayList();
			DefaultColumns();
		}
		protected void Initialize(XmlNode CagSubColumnNode)
		{
			m_ColumnList = new ArrayList();
			// For every column list value, create column object in array
			XmlNode columnListNode = CagSubColumnNode.SelectSingleNode("SubColumnArrayList");
			// If there is no SubColumnArrayList child, CagSubColumn elements are read directly
			// under the given node.
			if (columnListNode == null)
			{
				// legacy check. Originally there was no xml node
				// given in this method.
				columnListNode = CagSubColumnNode;
			}
			XmlNodeList CagSubColumnNodeList = columnListNode.SelectNodes("CagSubColumn");
			foreach(XmlNode CagSubColumnNode_loop in CagSubColumnNodeList)
			{
				this.m_ColumnList.Add(new CagSubColumn(CagSubColumnNode_loop));
			}
		}


		public ArrayList ColumnList
		{
			get
			{
				return m_ColumnList;
			}
			set
			{
				this.m_ColumnList = value;
			}
		}

		public void AddColumn(string fieldName,int location)
		{
			// The location is an ArrayList index and may run from 0 to Count inclusive, where
			// Count appends.
			m_ColumnList.Insert(location,new CagSubColumn(fieldName));
		}

		public void AddColumn(string fieldName)
		{
			m_ColumnList.Add(new CagSubColumn(fieldName));
		}

		public void RemoveColumn(int location)
		{
			m_ColumnList.RemoveAt(location);
		}

		/// <summary>
		/// The target index is counted after the column is removed. With [A,B,C,D], (1, 2) gives
		/// [A,C,D,B], and (2, -2) gives [C,A,B,D]; location+delta must stay within 0..Count-1.
		/// </summary>
		public void RepositionColumn(int location, int delta)
		{
			if(delta == 0)
				return;
			CagSubColumn tempCol = (CagSubColumn)m_ColumnList[location];
			m_ColumnList.RemoveAt(location);
			if(delta > 0)
				m_ColumnList.Insert(location + delta, tempCol);
			else
				m_ColumnList.Insert(location + delta, tempCol);
		}

		public void DefaultColumns()
		{
			// Load defaults for this protocol.
			CagViewerModel.LoadPropertiesFromFile(
				null, m_protocolName,
				false, true, false, false, false,
				null, null, null, null, null, null,
				this, null);
		}
		
		public void ReadFromXML(XmlNode node)
		{
			this.m_ColumnList.Clear();
			Initialize(node);
		}



		public override void DisplayInformation()
		{
			base.DisplayInformation ();
		}

		/// <summary>
		/// Only the columns are written; the protocol name comes from the constructor when the
		/// model is read back.
		/// </summary>
		public override void PersistWithXML(XmlTextWriter writer)
		{

			writer.WriteStartElement("SubColumnArrayList");
			foreach (CagSubColumn column in this.ColumnList)
			{
				column.PersistWithXML(writer);
			}
			writer.WriteEndElement();
		}


	}
}
