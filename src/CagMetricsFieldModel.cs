/*
 * Holds, for each protocol level, the list of metrics fields reported by the hardware plugin that
 * HelperFunctions finds for protocolName through the port collection model. The lists live in a
 * Hashtable keyed by the int level. The constructors that take a protocol fill it from the plugin,
 * and the copy path clones every field into new lists. UpdateMVC is an empty observer hook.
 */
using System.Collections;
using System.Windows.Forms;
using Agilent.BRARENIA.SPT.Tools;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	public class CagMetricsFieldModel : CagPersistableModelBase, IagObserver
	{
		private string protocolName;
		private CagPortCollectionModel portCollectionModel;

		/// <summary>
		/// Keys are int levels from 0 up to the plugin's MaxLevel. A level for which the plugin
		/// gave no list has no key.
		/// </summary>
		private Hashtable metricsFieldListMap;

		#region Overrides

		/// <summary>
		/// This constructor does no plugin lookup: protocol and port collection stay null and the
		/// map stays empty.
		/// </summary>
		public CagMetricsFieldModel()
			: base()
		{
			metricsFieldListMap = new Hashtable();
		}

		public CagMetricsFieldModel(string strInternalModelName, string protocolName, CagPortCollectionModel portCollectionModel) : base(strInternalModelName)
		{
			m_strInternalModelName = strInternalModelName;
			this.portCollectionModel = portCollectionModel;
			this.protocolName = protocolName;

			metricsFieldListMap = new Hashtable();

			// load defaults from protocol plugins
			LoadDefaultSettings();
		}

		public CagMetricsFieldModel(string strInternalModelName, string protocolName, CagPortCollectionModel portCollectionModel, System.Xml.XmlNode xmlNode) : base(strInternalModelName)
		{
			m_strInternalModelName = strInternalModelName;
			this.portCollectionModel = portCollectionModel;
			this.protocolName = protocolName;

			metricsFieldListMap = new Hashtable();

			// load defaults from protocol plugins, not from xmlNode
			LoadDefaultSettings();
		}

		public CagMetricsFieldModel(CagMetricsFieldModel rhs)
			: base(rhs)
		{ 
			metricsFieldListMap = new Hashtable();
			Copy(rhs); 
		}

		/// <summary>
		/// The map is cleared first, so a ShallowAssignment onto an existing model replaces its
		/// lists instead of merging them. The port collection is shared by reference.
		/// </summary>
		private void Copy(CagMetricsFieldModel rhs)
		{
			portCollectionModel = rhs.portCollectionModel;
			protocolName = rhs.protocolName;

			ArrayList rhsList, list;

			metricsFieldListMap.Clear();
			foreach (int hierLevel in rhs.metricsFieldListMap.Keys)
			{
				list = new ArrayList();
				rhsList = (ArrayList)rhs.metricsFieldListMap[hierLevel];
				// Each list and each field is cloned, so edits on the copy do not reach the
				// source.
				metricsFieldListMap[hierLevel] = list;

				foreach (MetricsField metricsField in rhsList)
					list.Add(metricsField.Clone());
			}
		}

		public void ShallowAssignment(
			CagMetricsFieldModel lhs,
			CagMetricsFieldModel rhs)
		{
			if (lhs != rhs)
			{
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			}
		}

		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			CagMetricsFieldModel lhsObj = (CagMetricsFieldModel)lhs;
			CagMetricsFieldModel rhsObj = (CagMetricsFieldModel)rhs;

			if (lhsObj != rhsObj)
			{
				lhsObj.Copy(rhsObj);
				base.ShallowAssignment(lhsObj, rhsObj);
			}
		}

		public override CagModelBase PolymorphicClone(bool bCopyModelData)
		{
			if (bCopyModelData)
				return new CagMetricsFieldModel(this);

			else
				return new CagMetricsFieldModel(m_strInternalModelName, protocolName, portCollectionModel);
		}

		#endregion

		#region Implementation

		public void LoadDefaultSettings()
		{
			// With no plugin found, the map is left as it was. Existing entries are not cleared;
			// each level that returns a list overwrites its own key.
			IAnalyzerHardware hardwarePlugin = HelperFunctions.GetHardwarePlugin(portCollectionModel, protocolName);

			// loop through all possible protocol levels, starting at the lowest
			if (hardwarePlugin != null)
			{
				// The bound is inclusive: a MaxLevel of 2 queries levels 0, 1 and 2. A null list
				// leaves that level without an entry.
				for (int i = 0; i <= hardwarePlugin.MaxLevel; i++)
				{
					ArrayList list = hardwarePlugin.GetMetricsFieldList(i);
					if (list != null)
						metricsFieldListMap[i] = list;
				}
			}
		}

		public ArrayList GetMetricsFieldList(int transLevel)
		{
			// Hashtable gives null for a missing key, so an unknown level returns null. The list
			// returned is the stored one, so editing it changes this model.
			return (ArrayList)metricsFieldListMap[transLevel];
		}

		
		#endregion

		#region IagObserver Members
		public void UpdateMVC(object sender, object notifyArgs) { }
		#endregion
	}
}
