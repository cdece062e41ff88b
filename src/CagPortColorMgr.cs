using System.Drawing;
using System.Collections;

using Agilent.BRARENIA.SPT.Tools;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// This purpose of this class is to provide a singleton manager to assign unique colors to ports.
	/// </summary>
	public sealed class CagPortColorMgr
	{
		/// <summary>
		/// Singleton that hands out display colours: fixed ones for known channel names and fresh
		/// ones from the unique colour list for everything else.
		/// </summary>
		private CagUniqColorList m_UniqColorList = null;
		private Hashtable m_ChannelColorMapping = new Hashtable();

		/// <summary>
		/// Private constructor - instance assign at declaration.
		/// </summary>
		private CagPortColorMgr() 
		{
			m_UniqColorList = new CagUniqColorList();

			// The order of these calls fixes which colour each channel gets, so inserting or
			// reordering entries shifts the colour of every later channel.
			m_ChannelColorMapping.Add("101/1A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("101/1B", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("101/2A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("101/2B", m_UniqColorList.GetUniqColor());

			m_ChannelColorMapping.Add("102/1A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("102/1B", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("102/2A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("102/2B", m_UniqColorList.GetUniqColor());

			m_ChannelColorMapping.Add("103/1A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("103/1B", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("103/2A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("103/2B", m_UniqColorList.GetUniqColor());

			m_ChannelColorMapping.Add("104/1A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("104/1B", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("104/2A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("104/2B", m_UniqColorList.GetUniqColor());

			m_ChannelColorMapping.Add("201/1A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("201/1B", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("201/2A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("201/2B", m_UniqColorList.GetUniqColor());

			m_ChannelColorMapping.Add("202/1A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("202/1B", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("202/2A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("202/2B", m_UniqColorList.GetUniqColor());

			m_ChannelColorMapping.Add("203/1A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("203/1B", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("203/2A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("203/2B", m_UniqColorList.GetUniqColor());

			m_ChannelColorMapping.Add("204/1A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("204/1B", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("204/2A", m_UniqColorList.GetUniqColor());
			m_ChannelColorMapping.Add("204/2B", m_UniqColorList.GetUniqColor());

		}
		
		/// <summary>
		/// Method to return the singular instance.
		/// </summary>
		/// <returns>The singular instance.</returns>
		public static CagPortColorMgr GetInstance()
		{
			return instance;
		}

		/// <summary>
		/// Initialize the instances.
		/// </summary>
		/// <param name="am">Application Model to be associated with this manager.</param>
		public void Initialize (CagApplicationModel am)
		{
		}

		/// <summary>
		/// Method to get the next unique color.
		/// </summary>
		/// <returns>Color which is unique among the preset colors.</returns>
		public Color GetUniqColor()
		{
			return m_UniqColorList.GetUniqColor();
		}

		public Color GetDefaultColor(string channelName)
		{
			if (m_ChannelColorMapping.ContainsKey(channelName))
			{
				return (Color) m_ChannelColorMapping[channelName];
			}
			// An unknown channel takes a new colour on every call, so the same name can get
			// different colours unless the caller keeps the result.
			return m_UniqColorList.GetUniqColor();
		}

		/// <summary>
		/// Singular instance.
		/// </summary>
		public static readonly CagPortColorMgr instance = new CagPortColorMgr();
	}
}
