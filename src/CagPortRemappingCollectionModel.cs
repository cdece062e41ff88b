using System;
using System.Collections;
using System.Xml;

//vendor supplied dlls (and associated source)
using AgtAnalyzerLib;
using AgtSession;
using Agilent.BRARENIA.SPT.Tools;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	#region CagPortRemappingCollectionModel
	/// <summary>
	/// Model element to store port remapping information
	/// </summary>
	public class CagPortRemappingCollectionModel : CagPersistableModelBase
	{
		#region constructors
		/// <summary>
		/// default constructor; only intended to be called by PolymorphicClone
		/// </summary>
		public CagPortRemappingCollectionModel()
		{}

		/// <summary>
		/// Primary constructor
		/// </summary>
		public CagPortRemappingCollectionModel(string strInternalModelName) : base(strInternalModelName)
		{
		}

		/// <summary>
		/// XML serialization constructor
		/// </summary>
		public CagPortRemappingCollectionModel(string strInternalModelName, XmlNode CagPortRemappingCollectionNode) :
												base(strInternalModelName)
		{

			XmlNodeList portRemappingList = CagPortRemappingCollectionNode == null ? null : CagPortRemappingCollectionNode.SelectNodes("CagPortRemappingModel");
			if (portRemappingList != null)
			{
				foreach (XmlNode remappingNode in portRemappingList)
				{
					// Each CagPortRemappingModel child node is loaded in document order. That
					// order later decides the positional pairing.
					Add(new CagPortRemappingModel("CagPortRemappingModel", remappingNode));
				}
			}
		}

		/// <summary>
		/// copy constructor
		/// </summary>
		public CagPortRemappingCollectionModel(CagPortRemappingCollectionModel rhs) : base(rhs)
		{
			// This class has no fields of its own to copy, so the base copy constructor holds the
			// state.
			Copy(rhs);			// deep copy
		}

		/// <summary>
		/// default constructor for skeleton model (not intended to be called by other users)
		/// </summary>
		public CagPortRemappingCollectionModel(string strInternalModelName, CagPortCollectionModel rhs) : base(strInternalModelName)
		{
			foreach (CagPortModel port in rhs.ChildrenModels)
			{
				// One remapping entry is created per current port, in the collection's order.
				Add(new CagPortRemappingModel("CagPortRemappingModel", port));
			}
		}

		#endregion

		#region member functions
		/// <summary>
		/// deep copy member function
		/// </summary>
		public void Copy(CagPortRemappingCollectionModel rhs)
		{
			m_PositionalChannelMappingByProtocol = null;	// the four maps are rebuilt from the new entries
		}

		/// <summary>
		/// deep member copy
		/// </summary>
		public void ShallowAssignment(CagPortRemappingCollectionModel lhs, CagPortRemappingCollectionModel rhs)
		{
			if (!object.ReferenceEquals(lhs, rhs))
			{
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			}
		}

		/// <summary>
		/// deep member copy polymorphically handled
		/// </summary>
		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			CagPortRemappingCollectionModel leftHandSide = (CagPortRemappingCollectionModel)lhs;
			CagPortRemappingCollectionModel rightHandSide = (CagPortRemappingCollectionModel)rhs;
			
			if (!object.ReferenceEquals(leftHandSide, rightHandSide))
			{
				leftHandSide.Copy(rightHandSide);
				base.ShallowAssignment(leftHandSide, rightHandSide);
			}
		}

		/// <summary>
		/// polymorphic way to clone/copy CagPortRemappingCollectionModel instances without explicit knowledge of model type
		/// </summary>
		public override CagModelBase PolymorphicClone(bool bCopyModelData)
		{
			if (bCopyModelData)
				return new CagPortRemappingCollectionModel(this);
			else
				return new CagPortRemappingCollectionModel(m_strInternalModelName);
		}

		public CagPortRemappingModel GetPortModel(string SourceString_p)
		{
			foreach (CagPortRemappingModel model in ChildrenModels)
			{
				if (model.SourceString == SourceString_p)
					return model;
			}
			return null;
		}

		public ArrayList GetPortModelsByProtocol(string protocolName)
		{
			ArrayList ret = new ArrayList();
			foreach (CagPortRemappingModel model in ChildrenModels)
			{
				if (model.ProtocolName == protocolName)
				{
					ret.Add(model);
				}
			}
			return ret;
		}

		public int NumPortModelsByProtocol(string protocolName)
		{
			int Ret = 0;
			foreach (CagPortRemappingModel model in ChildrenModels)
			{
				if (model.ProtocolName == protocolName)
				{
					Ret++;
				}
			}
			return Ret;
		}

		public bool DoesProtocolExist(string protocolName)
		{
			foreach (CagPortRemappingModel model in ChildrenModels)
			{
				if (model.ProtocolName == protocolName)
				{
					return true;
				}
			}
			return false;
		}

		private Hashtable ProtocolNameList
		{
			get
			{
				Hashtable ret = new Hashtable();
				foreach (CagPortRemappingModel model in ChildrenModels)
				{
					if (!ret.Contains(model.ProtocolName))
						ret.Add(model.ProtocolName, 0);
				}
				return ret;
			}
		}

		protected Hashtable m_PositionalChannelMappingByProtocol = null;
		protected Hashtable m_PositionalPortMappingByProtocol = null;
		protected Hashtable m_PositionalChannelMappingByProtocol2 = null;
		protected Hashtable m_PositionalPortMappingByProtocol2 = null;
		public Hashtable PositionalChannelMappingByProtocol
		{
			get
			{
				// All four maps are built together on first access and then cached. Ports added or
				// remapped later are not reflected until the field is reset to null.
				if (m_PositionalChannelMappingByProtocol == null)
				{
					m_PositionalChannelMappingByProtocol = new Hashtable();
					m_PositionalChannelMappingByProtocol2 = new Hashtable();
					m_PositionalPortMappingByProtocol = new Hashtable();
					m_PositionalPortMappingByProtocol2 = new Hashtable();
					CagPortCollectionModel CurrentPortCollectionModel = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;

					foreach (string ProtocolName in CurrentPortCollectionModel.ProtocolNameList.Keys)
					{
						ArrayList currentPorts = CurrentPortCollectionModel.GetPortModelsByProtocol(ProtocolName);
						int idx = 0;
						// Recorded ports of this protocol are paired in order with the current
						// ports of the same protocol. For example, the 2nd recorded USB2 port maps
						// to the 2nd current USB2 port, and extra recorded ports are left
						// unmapped.
						foreach (CagPortRemappingModel model in ChildrenModels)
						{
							if (idx >= currentPorts.Count)
								break;
							if (model.ProtocolName == ProtocolName)
							{
								CagPortModel current = currentPorts[idx] as CagPortModel;
								// Hashtable.Add throws on a duplicate key, so two current ports
								// with the same SourceString would stop construction part-way.
								m_PositionalChannelMappingByProtocol.Add(current.GetDefaultChannelString(0), model.GetDefaultChannelString(0));
								m_PositionalChannelMappingByProtocol.Add(current.GetDefaultChannelString(1), model.GetDefaultChannelString(1));
								m_PositionalPortMappingByProtocol.Add(current.SourceString, model.SourceString);
								// The maps ending in 2 hold the reverse direction, from recorded
								// to current. The maps without it go from current to recorded.
								m_PositionalChannelMappingByProtocol2.Add(model.GetDefaultChannelString(0), current.GetDefaultChannelString(0));
								m_PositionalChannelMappingByProtocol2.Add(model.GetDefaultChannelString(1), current.GetDefaultChannelString(1));
								m_PositionalPortMappingByProtocol2.Add(model.SourceString, current.SourceString);
								idx++;
							}
						}
					}
				}
				return m_PositionalChannelMappingByProtocol;
			}
		}

		// SourceString can be either a port or a channel (valid in some cases)
		public string CorrespondingChannel(string sourceString)
		{
			// Returns null when the source string has no positional partner.
			return (string)PositionalChannelMappingByProtocol[sourceString]; // automatically invokes the property and constructs it if not done so already
		}

		// SourceString can be either a port or a channel (valid in some cases)
		public string CorrespondingPort(string sourceString)
		{
			// Reading the property guarantees that all four maps exist before one is indexed
			// directly.
			Hashtable tmp = PositionalChannelMappingByProtocol; // just need to invoke the property to ensure that the class member has been constructed
			return (string)m_PositionalPortMappingByProtocol[sourceString];
		}
		
		// SourceString can be either a port or a channel (valid in some cases)
		public string CorrespondingChannel2(string sourceString)
		{
			Hashtable tmp = PositionalChannelMappingByProtocol; // just need to invoke the property to ensure that the class member has been constructed
			return (string)m_PositionalChannelMappingByProtocol2[sourceString];
		}
		
		// SourceString can be either a port or a channel (valid in some cases)
		public string CorrespondingPort2(string sourceString)
		{
			Hashtable tmp = PositionalChannelMappingByProtocol; // just need to invoke the property to ensure that the class member has been constructed
			return (string)m_PositionalPortMappingByProtocol2[sourceString];
		}
		
		/// <summary>
		/// display model information (primarily to aid in debugging)
		/// </summary>
		public override void DisplayInformation()
		{
			base.DisplayInformation();
		}

		#endregion member functions
	}
	#endregion CagPortRemappingCollectionModel
}
