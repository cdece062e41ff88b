using System.Diagnostics;

using System.Xml;

using Agilent.BRARENIA.SPT.Tools;


namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	public class CagViewerDecodeModel : CagPersistableModelBase
	{
		#region CagViewerDecodeModel Constructor/Copy/Clone/Polymorphic
		// ==========================================================================
		/// <summary>
		/// The default constructor.
		/// </summary>
		// ==========================================================================
		public CagViewerDecodeModel()
		{
			Initialize();
		}

		private string m_ProtocolName;

		// ==========================================================================
		/// <summary>
		/// This is for the creation of a new model class.
		/// It is used by the Clone method. 
		/// </summary>
		/// <param name="strInternalModelName"></param> 
		// ==========================================================================
		public CagViewerDecodeModel(string strInternalModelName, string protocolName) : base(strInternalModelName) 
		{
			m_ProtocolName = protocolName;

			Initialize();
		}

		/// <summary>
		/// A null node reads from the whole application parameters instead of a per-viewer node.
		/// </summary>
		public CagViewerDecodeModel(string strInternalModelName, string protocolName, XmlNode CagVDNode) : base(strInternalModelName) 
		{
			m_ProtocolName = protocolName;
			if (CagVDNode != null)
			{
				Initialize(CagVDNode); 
			}
			else
			{
				ReadFromXML(CagApplicationMgr.GetInstance().ApplicationModel.ApplicationParameters);
			}
		}

		public void ReadFromXML(XmlNode node_p)
		{
			Initialize(node_p);
		}
		protected void Initialize()
		{
			DefaultPreferences();
		}

		/// <summary>
		/// A missing ScsiDecodeMode element leaves the current mode unchanged.
		/// </summary>
		protected void Initialize(XmlNode CagVDNode)
		{
			XmlNode scsiModeNode = CagVDNode.SelectSingleNode ("ScsiDecodeMode");
			if (scsiModeNode != null)
			{
				this.ScsiDecodeMode = int.Parse(scsiModeNode.InnerText);
			}
		}

		// ==========================================================================
		/// <summary>
		/// The copy constructor.
		/// </summary>
		/// <param name="rhs"></param> 
		// ==========================================================================
		public CagViewerDecodeModel(CagViewerDecodeModel rhs) : base(rhs) 
		{
			Copy(rhs);
		}

		public void Copy(CagViewerDecodeModel rhs)
		{
			m_ProtocolName = rhs.m_ProtocolName;
			m_ScsiDecodeMode = rhs.m_ScsiDecodeMode;
		}

		// ================================================================================
		/// <summary>
		/// This method simply copies the values of one object's data members 
		/// in to the other, and then calls the ShallowAssignment method of 
		/// its superclass
		/// </summary>
		/// <param name="lhs">The object being assigned to</param>
		/// <param name="rhs">The right hand side of the copy</param>
		// ================================================================================
		public void ShallowAssignment(CagViewerDecodeModel lhs, CagViewerDecodeModel rhs)
		{
			Debug.Assert(lhs != null && rhs != null);
			if(lhs != rhs)
			{
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
				UpdateObservers(this,new SagViewerDecodeChanged());
			}
		}

		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			CagViewerDecodeModel left = lhs as CagViewerDecodeModel;
			CagViewerDecodeModel right = rhs as CagViewerDecodeModel;

			Debug.Assert(left != null && right != null);
			if(left != right)
			{
				left.Copy(right);
				base.ShallowAssignment(left, right);
				UpdateObservers(this,new SagViewerDecodeChanged());
			}
		}

		// ================================================================================
		/// <summary>
		/// The dynamic/legacy clone method.
		/// This method is what creates the actual clone.
		/// </summary>
		/// <param name="bCopyModelData">
		/// copy model data?
		/// false = Create new instance
		/// true = Create copy instance
		/// </param> 
		// ================================================================================
		public override CagModelBase PolymorphicClone(bool bCopyModelData)
		{
			if(bCopyModelData)
				return new CagViewerDecodeModel(this);
			return new CagViewerDecodeModel(m_strInternalModelName,m_ProtocolName);
		}
		#endregion

		#region CagViewerDecodeModel Properties

		#region ScsiDecodeMode
		/// <summary>
		/// Stored as an int index into m_ScsiDecodeModeStrings, so it must stay between 0 and 3.
		/// </summary>
		private int m_ScsiDecodeMode = (int) tScsiDecodeModes.SCSI_SBC2;
		[XmlSerializable()]
		public int ScsiDecodeMode
		{
			get { return m_ScsiDecodeMode; }
			set
			{
				// Only real changes notify observers.
				if(m_ScsiDecodeMode != value)
				{
					m_ScsiDecodeMode = value;
					UpdateObservers(this, new SagScsiModeChanged());
				}
			}
		}
		/// <summary>
		/// Throws for a mode outside the string table, for example a parsed value of 4.
		/// </summary>
		public string ScsiDecodeModeString
		{
			get { return m_ScsiDecodeModeStrings[m_ScsiDecodeMode]; }
		}
		public enum tScsiDecodeModes
		{
			SCSI_SBC2 = 0,
			SCSI_SSC2 = 1,
			SCSI_SCC2 = 2,
			SCSI_MMC3 = 3,
			N_SCSI_DECODE_MODES = 4,
		}
		/// <summary>
		/// Must stay in the same order as tScsiDecodeModes; N_SCSI_DECODE_MODES has no entry.
		/// </summary>
		private string[] m_ScsiDecodeModeStrings = new string[] 
			{ 
				"SBC2", 
				"SSC2", 
				"SCC2",
				"MMC3"
			};
		public string[] ScsiDecodeModeStrings
		{
			get { return m_ScsiDecodeModeStrings; }
		}
		#endregion ScsiDecodeMode

		#endregion CagViewerDecodeModel Properties

		#region CagViewerDecodeModel Methods
		/// <summary>
		/// Older sessions kept the mode under the global viewer preferences node.
		/// </summary>
		public bool LegacyReadFromXML(string ApplicationParameters)
		{
			string readPath = "ApplicationParameters/ApplicationModel/GlobalViewerPreferencesModel";
			
			return ReadFromXML (ApplicationParameters, readPath);

		}
		/// <summary>
		/// Returns false for empty parameters or a missing ScsiDecodeMode element; a non-numeric
		/// value throws from int.Parse.
		/// </summary>
		public bool ReadFromXML(string ApplicationParameters, string readPath)
		{
			// still called by other methods during opening of files before this new
			// format was made official.
			if(ApplicationParameters.Length == 0)
				return false;
			XmlDocument Xmldoc = new XmlDocument();
			Xmldoc.XmlResolver = null;
			Xmldoc.LoadXml(ApplicationParameters);

			XmlNode node = Xmldoc.SelectSingleNode(readPath + "/ScsiDecodeMode");
			if(node != null)
			{
				this.ScsiDecodeMode = int.Parse(node.InnerText);
			}
			else
			{
				return false;
			}
			return true;

		}

		/// <summary>
		/// Tries this model's own path first and falls back to the legacy location.
		/// </summary>
		public override void ReadFromXML(string ApplicationParameters)
		{
			if (!ReadFromXML(ApplicationParameters, this.ApplicationParametersPath))
			{
				LegacyReadFromXML(ApplicationParameters);
			}
		}

		public override void PersistWithXML(XmlTextWriter writer)
		{
			writer.WriteElementString("ScsiDecodeMode", this.ScsiDecodeMode.ToString());
		}

		/// <summary>
		/// Gets defaults from protocol
		/// </summary>
		public void DefaultPreferences()
		{
			CagViewerModel.LoadPropertiesFromFile(null, 
				m_ProtocolName,
				false, false, false, true, false,
				null, 
				this,
				null,
				null, 
				null, 
				null, 
				null, 
				null);
		}
		/// <summary>
		/// Displays information about its state to the console; 
		/// useful for debugging.
		/// </summary>
		public override void DisplayInformation()
		{
			base.DisplayInformation();
		}	
		#endregion
	
	}
}
