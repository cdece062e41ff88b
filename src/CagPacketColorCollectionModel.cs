/*
 * Manages one CagPacketColorModel child per protocol and per possible sub-protocol, with XML
 * element names formed by replacing spaces with underscores. When built with a protocol name and
 * node, it creates the children from that node. If the node is null, it uses a
 * PacketColorCollectionModel element in the application parameters XML; if neither exists, no
 * children are made at construction. GetPacketColorModel finds a child by name, or creates it with
 * default colors together with its sub-protocols. ReadFromXML(XmlNode) and ReadFromXMLEx refresh
 * existing children from a node without adding any.
 */
using System;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using Agilent.BRARENIA.SPT.Tools;
using System.Xml;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	public class CagPacketColorCollectionModel : CagPersistableModelBase
	{
        private CagPacketColorCollectionModel()
        {
        }

		public CagPacketColorCollectionModel(string strInternalModelName)
            : base(strInternalModelName)
		{
		}

		public CagPacketColorCollectionModel(CagPacketColorCollectionModel rhs)
			: base(rhs)
		{ 
			Copy(rhs); 
		}

        public CagPacketColorCollectionModel(
			string strInternalModelName,
            string ProtocolName_p,
            XmlNode CagPCCMNode)
			: base(strInternalModelName)
		{
			if (CagPCCMNode != null)
			{
				Initialize(CagPCCMNode,ProtocolName_p);
			}

			else
			{
				XmlNode legacyNode = GetLegacyNode();

				if (legacyNode != null)
				{
					Initialize(legacyNode, ProtocolName_p);
				}
			}
		}

        public void ReadFromXML(XmlNode node_p, string ProtocolName_p)
        {
            // Goes through Initialize, which adds a new child for each name even when one already
            // exists. GetPacketColorModel returns the first match.
            Initialize(node_p,ProtocolName_p);
        }

		protected void Initialize(XmlNode CagPCCMNode, string ProtocolName_p)
		{
			// Looks for a child element named after the underscored protocol name. When it is
			// absent, a null node is still passed to the new child. The top protocol is added
			// first, then each sub-protocol listed by CagProtocolMgr.
			XmlNode instanceNode = CagPCCMNode.SelectSingleNode(ProtocolName_p.Replace(" ","_"));

            Add(new CagPacketColorModel(ProtocolName_p.Replace(" ","_"),instanceNode));
			
            CagProtocolMgr protoMgr = CagProtocolMgr.GetInstance();

            IAnalyzerProtocol protocol = protoMgr.GetProtocol(ProtocolName_p);

			foreach (string subName in protocol.PossibleSubProtocols)
            {
                instanceNode = CagPCCMNode.SelectSingleNode(subName.Replace(" ", "_"));

                Add(new CagPacketColorModel(subName.Replace(" ","_"), instanceNode));
            }
        }

		protected XmlNode GetLegacyNode()
		{
			string ApplicationParametersString = CagApplicationMgr.GetInstance().ApplicationModel.ApplicationParameters;

			// An empty parameter string returns null without parsing. Otherwise LoadXml parses it,
			// which throws on malformed XML, and the result is null if the element path is not
			// there.
			if (ApplicationParametersString.Length == 0)
				return null;

			XmlDocument xmlApplicationDocument = new XmlDocument();
			xmlApplicationDocument.LoadXml(ApplicationParametersString);

			string applicationPath = "ApplicationParameters/ApplicationModel";

			return xmlApplicationDocument.SelectSingleNode(
				applicationPath + "/PacketColorCollectionModel");
		}

		public void Copy(CagPacketColorCollectionModel rhs)
		{
		}

		public void ShallowAssignment(
			CagPacketColorCollectionModel lhs,
			CagPacketColorCollectionModel rhs)
		{
			if (lhs != rhs)
			{
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			}
		}

		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			CagPacketColorCollectionModel lhsObj = (CagPacketColorCollectionModel)lhs;
			CagPacketColorCollectionModel rhsObj = (CagPacketColorCollectionModel)rhs;

			if (lhsObj != rhsObj)
			{
				lhsObj.Copy(rhsObj);
				base.ShallowAssignment(lhsObj, rhsObj);
			}
		}

		public override CagModelBase PolymorphicClone(bool bCopyModelData) 
		{  
			if (bCopyModelData)
				return new CagPacketColorCollectionModel(this);
			else
				return new CagPacketColorCollectionModel(m_strInternalModelName);
		}

		//  3RD STAGE CONSTRUCTION
		public override void CreateDependentModelData() 
		{
		}

		public CagPacketColorModel GetPacketColorModel(string protocolName)
		{
			foreach (CagPacketColorModel packetColorModel in ChildrenModels)
			{
				// Both spellings are checked because Initialize stores children under underscored
				// names, so "A B" finds a child named "A_B". A model created below keeps the name
				// exactly as given.
				if ((packetColorModel.ProtocolName == protocolName)||
					(packetColorModel.ProtocolName == protocolName.Replace(" ", "_")))
				{
					return packetColorModel;
				}
			}

            CagPacketColorModel pcm = new CagPacketColorModel(protocolName);
            Add(pcm);

            pcm.SetDefaultColors();

			CagProtocolMgr protoMgr = CagProtocolMgr.GetInstance();

			IAnalyzerProtocol analyzerProtocol = protoMgr.GetProtocol(protocolName);

            // This recursion makes sure every sub-protocol has a model. Each new one creates its
            // own sub-protocols in turn, and ones already present are returned untouched.
            foreach (string subName in analyzerProtocol.PossibleSubProtocols)
                GetPacketColorModel(subName);
            
            return pcm;
		}

		// 4TH STAGE DEPENDENT MODEL CONSTRUCTION
		public override void LinkModelObservers()
		{
        }

		// for debugging
		public override void DisplayInformation() 
		{
			base.DisplayInformation();
		}

        #region Serialization

        /// <summary>
        /// Reads all settings from an XML formatted node.
        /// </summary>
        /// <param name="node_p">XML node from which to pull settings.</param>
        public void ReadFromXML(XmlNode node_p)
        {
            //Copy over existing settings.
            foreach (CagPacketColorModel pcm in this.ChildrenModels)
            {
                try
                {
                    // A child with no matching element keeps its settings. An exception is
                    // swallowed per child, so the remaining children are still read.
                    XmlNode instanceNode = node_p.SelectSingleNode(pcm.ProtocolName.Replace(" ", "_"));
                    if (instanceNode != null)
                    {
                        pcm.ReadFromXML(instanceNode);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Reads all settings from an XML formatted node.
        /// </summary>
        /// <param name="node_p">XML node from which to pull settings.</param>
        public void ReadFromXMLEx(XmlNode node_p, bool ignoreMode)
        {
            //Copy over existing settings.
            foreach (CagPacketColorModel pcm in this.ChildrenModels)
            {
                try
                {
                    XmlNode instanceNode = node_p.SelectSingleNode(pcm.ProtocolName.Replace(" ", "_"));
                    if (instanceNode != null)
                    {
                        // Same lookup as ReadFromXML, but ignoreMode is passed through to each
                        // child's reader.
                        pcm.ReadFromXML(instanceNode, ignoreMode);
                    }
                }
                catch (Exception) { }
            }
        }
        #endregion
    }
}
