/*
 * Maps channel strings to colors for one protocol. Defaults come from
 * CagViewerModel.LoadPropertiesFromFile, with this model passed in. Missing channels are filled
 * lazily from CagPortColorMgr. The map is saved as one comma-joined string of "channel,ARGB"
 * pairs, built from the two default channel strings of every current port. It is read back from
 * the model's own node, from the application parameters, or, in the legacy case, from the
 * ApplicationModel section. A remapping-aware reader moves saved colors onto renamed channels. The
 * property setters notify observers with SagChannelColorsChanged.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AgtAnalyzerLib;
using Agilent.BRARENIA.SPT.Tools;
using System.Resources;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication {
#region structs

	/// <summary>
	/// Carries no data; receiving it only signals that the color map was replaced or reloaded.
	/// </summary>
	public struct SagChannelColorsChanged {

	} // struct SagChannelColorsChanged

#endregion

	public class CagChannelColorModel : CagPersistableModelBase {

#region protected data

		protected	string		m_ProtocolName;	// name of the protocol this CagChannelColorModel is for
		/// <summary>
		/// Values are boxed Colors. An absent key reads as null, which GetChannelColor replaces
		/// with a default.
		/// </summary>
		protected	Hashtable	m_ChannelColorMapping = new Hashtable(); // maps channel strings to colors

#endregion

#region contructors

		public CagChannelColorModel() {
			Initialize();
		}

		public CagChannelColorModel(string strInternalModelName, string protocolName) : base(strInternalModelName) {
			m_ProtocolName = protocolName;
			Initialize();
		} // CagChannelColorModel

        /// <summary>
        /// Does not load defaults: the map holds only what the XML supplies, or nothing if neither
        /// node exists. Other channels get defaults on first lookup.
        /// </summary>
        public CagChannelColorModel(string strInternalModelName, string protocolName, XmlNode CCMNode) : base(strInternalModelName) {
            m_ProtocolName = protocolName;
            // Make sure we're clear.
            m_ChannelColorMapping.Clear();
			if(CCMNode != null) {
				Initialize(CCMNode);
			} else {
				XmlNode LegacyNode = GetLegacyNode();
				if (LegacyNode != null) {
					Initialize(LegacyNode);
				}
			}
		} // CagChannelColorModel

        public void ReadFromXML(XmlNode node_p) {
		    Initialize(node_p);
        }

        /// <summary>
        /// Goes through the ChannelColorSaveString setter, so the map is cleared, refilled and
        /// observers are notified.
        /// </summary>
        protected void Initialize(XmlNode CCMNode) {
			XmlNode SaveStringNode = CCMNode.SelectSingleNode("ChannelColorSaveString");
			if(SaveStringNode != null && SaveStringNode.InnerText != null) {
				this.ChannelColorSaveString = SaveStringNode.InnerText;
			}
		} // Initialize

		protected void Initialize() {
            // Load in defaults.  Let xml overwrite, later.
            DefaultColors();
		} // Initialize

		/// <summary>
		/// Looks for ApplicationParameters/ApplicationModel/&lt;ModelName&gt;. Returns null when
		/// the parameters string is empty; malformed XML makes LoadXml throw.
		/// </summary>
		private XmlNode GetLegacyNode() {
			// If we're unable to find this node in the new format, it may be in
			// the old format.  So we'll go up the top level, stack the path,
			// and dig down to see if the information is in the old format.
			string		SessionParameters = CagApplicationMgr.GetInstance().ApplicationModel.ApplicationParameters;
			if(SessionParameters.Length == 0) { return null; } // if

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(SessionParameters);

			string		CategoryPath = "ApplicationParameters/ApplicationModel";
			return xmlDoc.SelectSingleNode(CategoryPath + "/" + ModelName);
		}

		public CagChannelColorModel(CagChannelColorModel rhs) : base(rhs) { Copy(rhs); } // CagChannelColorModel

        #endregion

		#region public mechanisms (Deep Copy, Shallow Copy, Polymorphic Clone)

		/// <summary>
		/// Hashtable.Clone copies the entries, so later edits to either map do not affect the
		/// other. Assigning through the property notifies this model's observers.
		/// </summary>
		public void Copy(CagChannelColorModel rhs) {
			m_ProtocolName = rhs.m_ProtocolName;
			ChannelColorMapping = (Hashtable) rhs.m_ChannelColorMapping.Clone();
		} // Copy

		public void ShallowAssignment(CagChannelColorModel lhs, CagChannelColorModel rhs) {
			if(lhs != rhs) {
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			} // if
		} // ShallowAssignment

		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs) {
			CagChannelColorModel lhsCast = (CagChannelColorModel) lhs;
			CagChannelColorModel rhsCast = (CagChannelColorModel) rhs;

			if(lhsCast != rhsCast) {
				lhsCast.Copy(rhsCast);
				base.ShallowAssignment(lhsCast, rhsCast);
			} // if
		} // ShallowAssignment

		/// <summary>
		/// Passing false builds a fresh model, which reloads the protocol defaults.
		/// </summary>
		public override CagModelBase PolymorphicClone(bool bCopyModelData) {
			if(bCopyModelData) { return new CagChannelColorModel(this); } // if

			return new CagChannelColorModel(m_strInternalModelName, m_ProtocolName);
		} // PolymorphicClone

		#endregion

#region accessors

		public string ProtocolName { get { return m_ProtocolName; } } // ProtocolName

		public string ChannelColorSaveString {
			// Builds four entries per port: channel 0's string and color, then channel 1's. For
			// example, two ports give eight entries, and a red channel appears as "-65536".
			// GetChannelColor inserts defaults for unknown channels, so reading this property can
			// add entries to the map.
			get {
				CagPortCollectionModel portCollectionModel = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;
				string[] colorStrings = new String[portCollectionModel.NumChildrenModels * 4];
				int nextIndex = 0;
				foreach(CagPortModel portModel in portCollectionModel.ChildrenModels) {
                    // Add channel mappings for Port
                    string channelString = portModel.GetDefaultChannelString(0);
					colorStrings[nextIndex++] = channelString;
                    colorStrings[nextIndex++] = GetChannelColor(channelString).ToArgb().ToString();
                    // Add channel mappings for Port2
                    channelString = portModel.GetDefaultChannelString(1);
					colorStrings[nextIndex++] = channelString;
                    colorStrings[nextIndex++] = GetChannelColor(channelString).ToArgb().ToString();
				} // foreach
				return String.Join(",", colorStrings);
			} // get
			// A null value keeps the map but still notifies. Otherwise the map is cleared first,
			// and a value with no comma leaves it empty. An odd number of tokens makes the i+1
			// index go out of range. A repeated channel keeps its last color.
			set {
				if(value != null) {
					string[] colorStrings = Regex.Split(value, ",");
					m_ChannelColorMapping.Clear();
					if(colorStrings.Length > 1) {
						for(int i = 0; i < colorStrings.Length; i+=2) {
							m_ChannelColorMapping[colorStrings[i]] = Color.FromArgb(Int32.Parse(colorStrings[i+1]));
						} // for
					} // if
				}
				UpdateObservers(this, new SagChannelColorsChanged());
			} // set
		}

		public Hashtable ChannelColorMapping {
			get { return m_ChannelColorMapping; }
			// Stores the given table itself rather than a copy, then notifies.
			set {
				m_ChannelColorMapping = value;
				UpdateObservers(this, new SagChannelColorsChanged());
				} // set
		}

        /// <summary>
        /// Unlike the property setters, this sends no change notification.
        /// </summary>
        public void SetChannelColor(string channelString, Color color) {
            m_ChannelColorMapping[channelString] = color;
        }

		/// <summary>
		/// Stores the default it looks up, so later calls and the save string see the same color.
		/// </summary>
		public virtual Color GetChannelColor(string channelString) {
            if(m_ChannelColorMapping[channelString] == null) {
                m_ChannelColorMapping[channelString] = CagPortColorMgr.GetInstance().GetDefaultColor(channelString);
            }
            return (Color) m_ChannelColorMapping[channelString];
        } // GetChannelColor

#endregion

		/// <summary>
		/// Parses the saved pairs, then for each current port channel asks prcm which saved channel
		/// it corresponds to and copies that color. For example, if CorrespondingChannel("B")
		/// returns "A" and "A" was saved red, "B" becomes red. Channels without a match get
		/// defaults later. Any exception leaves the old map in place, and no observers are
		/// notified.
		/// </summary>
		public void ReadFromXML(XmlNode node_p, CagPortRemappingCollectionModel prcm) {
			try {
				XmlNode saveStringNode = node_p.SelectSingleNode("ChannelColorSaveString");
				if((saveStringNode != null) && (saveStringNode.InnerText != null)) {
					Hashtable prevCCMap = new Hashtable();
					string[] loadedColorStrings = Regex.Split(saveStringNode.InnerText, ",");
					prevCCMap.Clear();
					if(loadedColorStrings.Length > 1) {
						for(int i = 0; i < loadedColorStrings.Length; i+=2) {
							prevCCMap[loadedColorStrings[i]] = Color.FromArgb(Int32.Parse(loadedColorStrings[i+1]));
						} // for
					} // if

					Hashtable newCCMap = new Hashtable();
					CagPortCollectionModel portCollectionModel = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;
					foreach(CagPortModel pm in portCollectionModel.ChildrenModels) {
						string str1 = pm.GetDefaultChannelString(0);
						string str1c = prcm.CorrespondingChannel(str1);
						if(str1c != null && prevCCMap[str1c] != null) {
							newCCMap[str1] = prevCCMap[str1c];
						}
						string str2 = pm.GetDefaultChannelString(1);
						string str2c = prcm.CorrespondingChannel(str2);
						if(str2c != null && prevCCMap[str2c] != null) {
							newCCMap[str2] = prevCCMap[str2c];
						}
					}
					m_ChannelColorMapping = newCCMap;
				}
			} catch (Exception) {} // try/catch
		} // ReadFromXML

		/// <summary>
		/// Reads the save string under ApplicationParametersPath; the setter then clears the map,
		/// refills it and notifies.
		/// </summary>
		public override void ReadFromXML(string ApplicationParameters) {
			if(ApplicationParameters.Length == 0) { return; } // if

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(ApplicationParameters);

			XmlNode		Node = xmlDoc.SelectSingleNode(ApplicationParametersPath + "/ChannelColorSaveString");
			if(Node != null && Node.InnerText != null) {
				this.ChannelColorSaveString = Node.InnerText;
			}
		} // ReadFromXML

		public override void PersistWithXML(XmlTextWriter writer) {
			// Persists the getter's output, so channels missing from the map are written with
			// their defaults.
			writer.WriteElementString("ChannelColorSaveString", ChannelColorSaveString);
		} // PersistWithXML

		public virtual void DefaultColors() {
			// Loads this protocol's default colors into this model through the viewer properties
			// loader.
			CagViewerModel.LoadPropertiesFromFile(null, m_ProtocolName, false, false, true, false, false, null, null, null, this, null, null, null, null);
		} // DefaultColors

		public override void DisplayInformation() {
			base.DisplayInformation();
		}
	} // CagChannelColorModel
} // namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
