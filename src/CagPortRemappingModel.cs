using System;
using System.Collections;
using System.Xml;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Agilent.BRARENIA.SPT.Tools;
using AgtAnalyzerLib;
namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// Summary description for CagPortRemappingModel.
	/// </summary>
	public class CagPortRemappingModel : CagPersistableModelBase
	{

		/// <summary>
		/// The int.MinValue defaults mark a model whose module and port numbers were never set, so
		/// SourceString reads as two large negative numbers until they are assigned.
		/// </summary>
		private EAgtModuleType m_moduleType = EAgtModuleType.AGTMOD_UNKNOWN;
		private int m_ModuleNum = int.MinValue;
		private int m_PortNum = int.MinValue;
		public string m_ProtocolName = "";
		Hashtable m_ChannelNames = new Hashtable();

		#region Constructor and member functions
		
		private CagPortRemappingModel()
		{
		}

		public CagPortRemappingModel(string strInternalModelName)
			: base(strInternalModelName)
		{
		}

		public CagPortRemappingModel(string strInternalModelName, XmlNode CagPortRemappingModelNode)
			: base(strInternalModelName)
		{
			//
			// Assuming this is how a node's text is retrieved.
			//

			XmlNode TmpNode = CagPortRemappingModelNode.SelectSingleNode("ModuleNum");
			// ModuleNum, PortNum, ProtocolName and ModuleType must all be present; a missing node
			// or a non-numeric or unknown value throws instead of falling back to a default.
			m_ModuleNum = int.Parse(TmpNode.InnerText);
			TmpNode = CagPortRemappingModelNode.SelectSingleNode("PortNum");
			m_PortNum = int.Parse(TmpNode.InnerText);
			TmpNode = CagPortRemappingModelNode.SelectSingleNode("ProtocolName");
			m_ProtocolName = TmpNode.InnerText;
			m_moduleType = (EAgtModuleType) Enum.Parse(typeof(EAgtModuleType), CagPortRemappingModelNode.SelectSingleNode("ModuleType").InnerText);

			//
			// This is for backward compatibility.
			//
			m_ChannelNames = new Hashtable();
			// ChanAName and ChanBName are optional, so a file without them loads with an empty
			// channel name table.
			TmpNode = CagPortRemappingModelNode.SelectSingleNode("ChanAName");
			if (TmpNode != null)
			{
				// The table was just created, so key 0 is never present here; the overwrite branch
				// only guards against reordering.
				if (m_ChannelNames.Contains(0))
				{
					m_ChannelNames[0] = TmpNode.InnerText;
				}
				else
				{
					m_ChannelNames.Add(0, TmpNode.InnerText);
				}
			}
			TmpNode = CagPortRemappingModelNode.SelectSingleNode("ChanBName");
			if (TmpNode != null)
			{
				if (m_ChannelNames.Contains(1))
				{
					m_ChannelNames[1] = TmpNode.InnerText;
				}
				else
				{
					m_ChannelNames.Add(1, TmpNode.InnerText);
				}
			}
		}

		public CagPortRemappingModel(CagPortRemappingModel rhs)
			: base(rhs)
		{
			Copy(rhs);
		}

		/// <summary>
		/// Constructor taking a port model as input.
		/// This is used when renaming a protocol, to let the port collection know about the new protocol name.
		/// </summary>
		public CagPortRemappingModel(string strInternalModelName, CagPortModel rhs): base(strInternalModelName)
		{
			m_moduleType		= rhs.ModuleType;
			m_ModuleNum			= rhs.ModuleNum;
			m_ProtocolName		= rhs.ProtocolName;
			m_PortNum			= rhs.PortNum;
			m_ChannelNames = new Hashtable();
			// The clone gives this model its own table, so renaming entries here leaves the port
			// model's names untouched.
			m_ChannelNames = (Hashtable)rhs.ChannelNames.Clone();
		}


		public void Copy(CagPortRemappingModel rhs)
		{
			//
			// Assuming ModuleName does not need to be copied.
			// Assuming the internalModelName identifies the model
			// Assuming LocationString as a read only property.
			//
			m_moduleType		= rhs.m_moduleType;
			m_ModuleNum			= rhs.m_ModuleNum;
			m_ProtocolName		= rhs.m_ProtocolName;
			m_PortNum			= rhs.m_PortNum;
			m_ProtocolName		= rhs.m_ProtocolName;
			// Cloned so that later edits to this model's channel names do not show up in the
			// source model.
			m_ChannelNames		= (Hashtable)rhs.ChannelNames.Clone();
		}

		public void ShallowAssignment(CagPortRemappingModel lhs, CagPortRemappingModel rhs)
		{
			// Reference comparison; assigning a model to itself is skipped entirely.
			if (lhs != rhs)
			{
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			}//end of if
		}


		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			// Throws InvalidCastException when either argument is not a CagPortRemappingModel.
			CagPortRemappingModel tlhs = (CagPortRemappingModel)lhs;
			CagPortRemappingModel trhs = (CagPortRemappingModel)rhs;

			if (tlhs != trhs)
			{
				tlhs.Copy(trhs);
				base.ShallowAssignment(tlhs, trhs);
			} //end of if 

		}

		public override CagModelBase PolymorphicClone(bool bCopyModelData)
		{
			//
			// A copy constructor will create a cloned copy of this.
			//
			if (bCopyModelData == true)
			{
				return new CagPortRemappingModel(this);
			}
			else
			{

				// Without model data only the internal name carries over, and the numbers keep
				// their int.MinValue defaults.
				return new CagPortRemappingModel(this.m_strInternalModelName);
			}
		}
		#endregion Constructor and member functions

		#region Properties

		public EAgtModuleType ModuleType
		{
			get{ return m_moduleType; }
			set{ m_moduleType = value; }
		}

		public int ModuleNum
		{
			get {return m_ModuleNum;}
			set {m_ModuleNum = value;}
		}
		
		public int PortNum
		{
			get {return m_PortNum;}
			set {m_PortNum = value;}
		}

		/// <summary>
		/// String identifier of the source
		/// </summary>
		public string SourceString
		{
			// For module 2, port 3 this gives "2/3".
			get {return m_ModuleNum + "/" + m_PortNum;}
		}

		/// <summary>
		/// Return the default port name based on source and channel.
		/// This will be of the form MODULE#/PORT#CHAN
		/// </summary>
		public string GetDefaultChannelString(int channel)
		{
			// Any channel other than 0 gets "B", so module 2, port 3, channel 1 gives "2/3B" and
			// channel 5 gives "2/3B" too.
			return m_ModuleNum + "/" + m_PortNum + (channel == 0 ? "A":"B");
		}

		public string ProtocolName
		{
			get {return m_ProtocolName; }
			set {m_ProtocolName = value; }
		}

		/// <summary>
		/// Hastable containing the channel names
		/// </summary>
		public Hashtable ChannelNames
		{
			get {return m_ChannelNames; }
		}

		#endregion Properties

		#region IPersistable Members

		/// <summary>
		/// Display Identification information about this object.
		/// </summary>
		public override void DisplayInformation()
		{
			base.DisplayInformation();
		}

		/// <summary>
		/// Implement the IComparable interface.
		/// </summary>
		public override int CompareTo(object obj)
		{
			if (obj.GetType() != this.GetType())
				throw new ArgumentException("object of different types not supported to be compared.");

			CagPortRemappingModel LocationModel = (CagPortRemappingModel)obj;

			// By module number, then by port number.
			int result = m_ModuleNum.CompareTo(LocationModel.m_ModuleNum);
			return result != 0 ? result : m_PortNum.CompareTo(LocationModel.m_PortNum);
		}

		/// <summary>
		/// Implement the IPersistable interface WriteXML function.
		/// </summary>
		public override void PersistWithXML(System.Xml.XmlTextWriter writer)
		{
			writer.WriteElementString("ModuleNum", m_ModuleNum.ToString() );
			writer.WriteElementString("PortNum", m_PortNum.ToString());
			writer.WriteElementString("ProtocolName", ProtocolName);
			writer.WriteElementString("ModuleType", ModuleType.ToString());
			// Channel names are written only when present, which matches the optional read in the
			// XML constructor.
			if (m_ChannelNames.Contains(0))
			{
				writer.WriteElementString("ChanAName", (string)m_ChannelNames[0]);
			}
			if (m_ChannelNames.Contains(1))
			{
				writer.WriteElementString("ChanBName", (string)m_ChannelNames[1]);
			}
		}
		#endregion

	}
}
