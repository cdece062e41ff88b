using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// Loads the hardware plug-ins (IAnalyzerHardware classes) from the protocol folder, the way
	/// CagProtocolMgr loads the protocols, and hands them out by module type (their PortType).
	/// </summary>
	public sealed class CagPluginMgr
	{
		private CagPluginMgr()
		{
			string plugindir = CagHKLMRegistryMgr.GetInstance().ReadFromRegistry(ANALYZER_SUBKEY, "ProtocolDirectory", "") + "\\Protocols";
			if (!Directory.Exists(plugindir))
			{
				return;
			}

			foreach (string each in Directory.GetFiles(plugindir, "*.dll"))
			{
				try
				{
					foreach (Type objtype in Assembly.LoadFrom(each).GetTypes())
					{
						if (objtype.IsClass && !objtype.IsAbstract && typeof(IAnalyzerHardware).IsAssignableFrom(objtype))
						{
							IAnalyzerHardware plugin = (IAnalyzerHardware)Activator.CreateInstance(objtype);
							m_Plugins[plugin.PortType] = plugin;
						}
					}
				}
				catch (ReflectionTypeLoadException)
				{
				}
				catch (BadImageFormatException)
				{
				}
			}
		}

		public static CagPluginMgr GetInstance()
		{
			if (instance == null)
			{
				instance = new CagPluginMgr();
			}

			return instance;
		}

		/// <summary>
		/// The plug-in for a module type name (an EAgtModuleType name), or null when none handles it.
		/// </summary>
		public IAnalyzerHardware GetPlugin(string moduleType)
		{
			return (IAnalyzerHardware)m_Plugins[moduleType];
		}

		public string GetProtocolName(string moduleType)
		{
			IAnalyzerHardware plugin = GetPlugin(moduleType);
			return plugin == null ? "" : plugin.ProtocolName;
		}

		public string GetFilterSequenceName(string moduleType)
		{
			IAnalyzerHardware plugin = GetPlugin(moduleType);
			return plugin == null ? "" : plugin.FilterSequenceName;
		}

		private Hashtable m_Plugins = new Hashtable();
		static private CagPluginMgr instance = null;
		const string ANALYZER_SUBKEY = @"\Applications\ProtocolAnalyzer";
	}
}
