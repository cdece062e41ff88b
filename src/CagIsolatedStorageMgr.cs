/*
 * Keeps program settings as an XML document in a per-user, per-assembly isolated storage file,
 * under a root element named ProgramSettings. A session starts with OpenStorage, which takes a
 * lock, opens the file and loads it into memory. The plain read and write methods then find
 * elements in that in-memory document by slash-separated paths. CloseStorage writes the document
 * back only if it changed, closes the file and releases the lock, and each Ex method wraps one
 * such call in that open and close pair. A missing or unparsable file is replaced by a default
 * document whose Version element holds 0.0.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml;
using System.IO.IsolatedStorage;
using System.Threading;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// CLASS:		CagIsolatedStorageMgr
	/// 
	/// DESCRIPTION:The CagIsolatedStorageMgr class manages program settings
	/// 
	/// </summary>  
	public sealed class CagIsolatedStorageMgr
	{
		// member data
public static readonly CagIsolatedStorageMgr instance = new CagIsolatedStorageMgr();

		/// <summary>
		/// In-memory copy of the settings file, replaced on each OpenStorage. The plain Get, Has,
		/// Set and Remove methods read and change only this copy, so they depend on an earlier
		/// OpenStorage, and their changes reach the file only at CloseStorage.
		/// </summary>
		private XmlDocument m_Document; 
		/// <summary>
		/// Used only as a Monitor lock object, not through Mutex methods. OpenStorage enters it and
		/// CloseStorage exits it, so one thread at a time holds the storage between those two
		/// calls.
		/// </summary>
		private Mutex OpenLock;

		#region Singleton
		/// <summary>
		/// Runs once, when the shared instance is created, and makes sure the settings file exists,
		/// writing a default document into it when none is found. An existing file is not opened or
		/// read here.
		/// </summary>
		private CagIsolatedStorageMgr()
		{
			try
			{
				OpenLock = new Mutex();

				m_IsoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
				// if file doesn't exist create it
				if(m_IsoStore.GetFileNames("ProgramSettings.xml").Length == 0)
				{
					m_Stream = new IsolatedStorageFileStream("ProgramSettings.xml", FileMode.Create, m_IsoStore);
					if(m_Stream == null)
						return;
				
					m_Document = new XmlDocument();
					XmlNode root = m_Document.AppendChild(m_Document.CreateElement("ProgramSettings"));
					
					// add a version section so we can handle settings versions in the future
					XmlNode version = root.AppendChild(m_Document.CreateElement("Version"));
					version.InnerText = "0.0";

					// Marked as changed so that the CloseStorage call in the finally block writes
					// this default document into the new, empty file.
					m_ContentsModified = true;
				}
			}
			finally
			{
				// Saves the default document, if one was built, and closes the new stream and the
				// store.
				CloseStorage();
			}
			
			
			// since we just created it, we don't need to rewrite it
			m_ContentsModified = false;
		}

	
		/// <summary>
		/// Returns the single instance built at type initialization, so every caller shares its
		/// document, stream and lock.
		/// </summary>
		public static CagIsolatedStorageMgr GetInstance()
		{
			return instance;
		}
		#endregion

		#region General
		/// <summary>
		/// Callers must pair this with CloseStorage, which saves any change; the Ex methods do both
		/// around a single operation. Other threads wait here until that CloseStorage.
		/// </summary>
		public bool OpenStorage()
		{
			// Enter and the matching Exit in CloseStorage must run on the same thread. The lock
			// stays held even when this method returns false, so callers must call CloseStorage in
			// every case.
			Monitor.Enter(OpenLock);	// released by CloseStorage
			{
				// Reset at the start of each session so that CloseStorage writes only what this
				// session changed.
				m_ContentsModified = false;
				m_Stream = null;

				m_IsoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
				// Makes up to 20 attempts 100 ms apart, about two seconds in all, while opening
				// the file throws. The break ends the loop at the first stream that opens.
				for(int i=0; i<20; i++)
				{
					try
					{
						m_Stream = new IsolatedStorageFileStream("ProgramSettings.xml", FileMode.OpenOrCreate, m_IsoStore);
						break;
					}
					catch(Exception)
					{
						Thread.Sleep(100);
						continue;
					}
				}


				// If all 20 tries fail, the stream stays null and the file is left as it is.
				if(m_Stream == null )
					return false;

				m_Document = new XmlDocument();
				// A null resolver keeps Load from fetching external resources, such as a DTD named
				// in the file.
				m_Document.XmlResolver = null;
                
				try
				{
					// A newly created empty file also fails to parse, so a first run lands in the
					// catch below, just as a damaged file does.
					m_Document.Load(m_Stream);
					m_ContentsModified = false;
				}
				catch(Exception)
				{
					m_Stream.Close(); 
					// FileMode.Create truncates the unreadable file, and CloseStorage later fills
					// it with the default document built next.
					m_Stream = new IsolatedStorageFileStream("ProgramSettings.xml", FileMode.Create, m_IsoStore);
					if(m_Stream == null)
						return false;
				
					m_Document = new XmlDocument();
					XmlNode root = m_Document.AppendChild(m_Document.CreateElement("ProgramSettings"));
					
					// add a version section so we can handle settings versions in the future
					XmlNode version = root.AppendChild(m_Document.CreateElement("Version"));
					version.InnerText = "0.0";

					m_ContentsModified = true;
				}
				return true;
			}
		}

		/// <summary>
		/// Returns false both when the path matches no node and when it is not valid XPath, since
		/// the exception is caught. The section is joined to the name with '/', so it may itself
		/// hold several steps.
		/// </summary>
		public bool HasValue(string section, string name)
		{
			try
			{
				XmlNode node = m_Document.DocumentElement.SelectSingleNode(section + "/" + name);
				return(node != null);					
			}
			catch(Exception)
			{
				return false;
			}
		}

		// opens storage if not already open then closes
		public bool HasValueEx(string section, string name)
		{
			bool result = false;
			try
			{
				// The finally block's CloseStorage releases the lock taken here even when the
				// lookup throws. Every Ex method below follows the same pattern of open, one call,
				// close.
				OpenStorage();
				result = HasValue(section, name);
			}
			finally
			{
				CloseStorage(); 
			}
			return result;
		}

		public bool GetBoolValue(string section, string name, bool defaultValue)
		{
			try
			{
				XmlNode node = m_Document.DocumentElement.SelectSingleNode(section + "/" + name);
				if(node != null)
				{
					// bool.Parse accepts only True or False, ignoring case and surrounding spaces.
					// Any other text, a missing node or a bad path gives defaultValue.
					return bool.Parse(node.InnerText);	
				}
				else
					return defaultValue;					
			}
			catch(Exception)
			{
				return defaultValue;
			}
		}

		// opens storage if not already open then closes
		public bool GetBoolValueEx(string section, string name, bool defaultValue)
		{
			bool result = false;
			try
			{
				OpenStorage();
				result = GetBoolValue(section, name, defaultValue);
			}
			finally
			{
				CloseStorage(); 
			}
			return result;
		}

		public int GetInt32Value(string section, string name, int defaultValue)
		{
			try
			{
				XmlNode node = m_Document.DocumentElement.SelectSingleNode(section + "/" + name);
				if(node != null)
				{
					// Text such as 9600 gives 9600. Text that is not an integer, or that lies
					// outside the Int32 range, makes int.Parse throw and yields defaultValue.
					return int.Parse(node.InnerText);
				}
				else
					return defaultValue;
			}
			catch(Exception)
			{
				return defaultValue;
			}
		}
		
		// opens storage if not already open then closes
		public int GetInt32ValueEx(string section, string name, int defaultValue)
		{
			int result = defaultValue;
			try
			{
				OpenStorage();
				result = GetInt32Value(section, name, defaultValue);
			}
			finally
			{
				CloseStorage(); 
			}
			return result;
		}

		public Color GetColorValue(string section, string name, Color defaultValue)
		{
			try
			{
				XmlNode node = m_Document.DocumentElement.SelectSingleNode(section + "/" + name);
				if(node != null)
				{					
					// The stored text is read as one signed 32-bit ARGB integer; for example,
					// -16777216 (0xFF000000) gives opaque black.
					return Color.FromArgb(int.Parse(node.InnerText));
				}
				else
					return defaultValue;
			}
			catch(Exception)
			{
				return defaultValue;
			}
		}
		
		// opens storage if not already open then closes
		public Color GetColorValueEx(string section, string name, Color defaultValue)
		{
			Color result = defaultValue;
			try
			{
				OpenStorage();
				result = GetColorValue(section, name, defaultValue);
			}
			finally
			{
				CloseStorage(); 
			}
			return result;
		}

		public string GetValue(string section, string name) 
		{
			try
			{
				XmlNode node = m_Document.DocumentElement.SelectSingleNode(section + "/" + name);
				// A missing node leaves node null, so reading InnerText throws and the catch
				// returns an empty string. That result cannot be told apart from a stored empty
				// value.
				return node.InnerText;					
			}
			catch(Exception)
			{
				return "";
			}
		}
		
		// opens storage if not already open then closes
		public string GetValueEx(string section, string name) 
		{
			string result = "";
			try
			{
				OpenStorage();
				result = GetValue(section, name);
			}
			finally
			{
				CloseStorage(); 
			}
			return result;
		}

		/// <summary>
		/// Does the same lookup, but a missing node or a bad path returns defaultValue instead of
		/// an empty string.
		/// </summary>
		public string GetValue(string section, string name, string defaultValue)
		{
			try
			{
				XmlNode node = m_Document.DocumentElement.SelectSingleNode(section + "/" + name);
				return node.InnerText;					
			}
			catch(Exception)
			{
				return defaultValue;
			}
		}

		// opens storage if not already open then closes
		public string GetValueEx(string section, string name, string defaultValue)
		{
			string result = defaultValue;
			try
			{
				OpenStorage();
				result = GetValue(section, name, defaultValue);
			}
			finally
			{
				CloseStorage(); 
			}
			return result;
		}

		public string GetValue(string section, string section2, string name, string defaultValue)
		{
			string result;
			try
			{
				// Joins both sections and the name into one path; for example, Ports, COM1 and
				// Baud look up Ports/COM1/Baud under the root.
				XmlNode node = m_Document.DocumentElement.SelectSingleNode(section + "/" + section2 + "/" + name);
				result = node.InnerText;					
			}
			catch(Exception)
			{
				result = defaultValue;
			}
			return result;
		}

		// opens storage if not already open then closes
		public string GetValueEx(string section, string section2, string name, string defaultValue)
		{
			string result = defaultValue;
			try
			{
				OpenStorage();

				result = GetValue(section, section2, name, defaultValue);
			}
			finally
			{
				CloseStorage(); 
			}
			return result;
		}

		/// <summary>
		/// Walks sectionPath from the root one '/'-separated step at a time, creating each missing
		/// element, then creates the name element if needed and replaces its text. For example,
		/// SetValue("Ports/COM1", "Baud", "9600") on an empty root yields
		/// ProgramSettings/Ports/COM1/Baud holding 9600. A second call with 19200 changes only that
		/// text.
		/// </summary>
		public void SetValue(string sectionPath, string name, string value) 
		{
			// Set before any work, so the file is rewritten at CloseStorage even when the value is
			// unchanged or a later step throws.
			m_ContentsModified = true;

			XmlNode section = m_Document.DocumentElement;
			string[] pathParts = sectionPath.Split('/');
			XmlNode sectionNode = null;
			for(int i=0; i<pathParts.Length; i++)
			{
				// When several siblings share a name, SelectSingleNode returns the first, so this
				// method walks and updates only the first one.
				sectionNode=section.SelectSingleNode(pathParts[i]);
				if(sectionNode==null)
				{
					sectionNode = section.AppendChild(m_Document.CreateElement(pathParts[i]));
				}
				section = sectionNode;
			}
			XmlNode node = sectionNode.SelectSingleNode(name);
			if(node == null)
			{
				node = sectionNode.AppendChild(m_Document.CreateElement(name));
			}
			node.InnerText = value;
		}

		// opens storage if not already open then closes
		public void SetValueEx(string sectionPath, string name, string value) 
		{
			try
			{
				OpenStorage();
				SetValue(sectionPath, name, value);
			}
			finally
			{
				CloseStorage(); 
			}
		}

		public string CombinePaths(string s1, string s2)
		{
			// Spaces become underscores because XML element names cannot contain spaces, and
			// SetValue turns each path part into an element. For example, "Serial Port" and "Baud
			// Rate" give Serial_Port/Baud_Rate.
			return (s1 + "/" + s2).Replace(" ", "_");
		}
		public string CombinePaths(string s1, string s2, string s3)
		{
			return CombinePaths(CombinePaths(s1, s2), s3).Replace(" ", "_");
		}
		public string CombinePaths(string s1, string s2, string s3, string s4)
		{
			return CombinePaths(CombinePaths(s1, s2), CombinePaths(s3, s4)).Replace(" ", "_");
		}

		public void RemoveValue(string section, string name) 
		{
			// Set even when nothing is found, so CloseStorage rewrites the file in that case too.
			m_ContentsModified = true;

			// Unlike SetValue, this passes the section straight to SelectSingleNode, so it may be
			// a multi-step path. Only the first matching child is removed.
			XmlNode sectionNode = m_Document.DocumentElement.SelectSingleNode(section);
			if(sectionNode == null)
				return;

			XmlNode node = sectionNode.SelectSingleNode(name);
			if(node == null)
				return;
			
			node = sectionNode.RemoveChild(node);
		}

		// opens storage if not already open then closes
		public void RemoveValueEx(string section, string name)
		{		
			try
			{
				OpenStorage();
				RemoveValue(section, name);
			}
			finally
			{
				CloseStorage(); 
			}
		}

		public void CloseStorage()
		{
			try
			{
				if(m_Stream != null )
				{
					if(m_ContentsModified == true)
					{
						m_Stream.Seek(0, SeekOrigin.Begin);
						// Truncating before Save keeps a shorter document from leaving the old
						// file's trailing bytes behind it.
						m_Stream.SetLength(0); // clear out the stream
						m_Document.Save(m_Stream);
					}
					m_Stream.Close();
				}

				if(m_IsoStore != null)
					m_IsoStore.Close();
			}
			finally
			{
				// Only the thread that holds the lock may exit it. This check makes the call
				// harmless from the constructor, which never enters the lock, and from a thread
				// that did not open storage.
				if(Monitor.IsEntered(OpenLock))
					Monitor.Exit(OpenLock);
			}
		}

		IsolatedStorageFile m_IsoStore = null;
		/// <summary>
		/// Set by OpenStorage. CloseStorage saves and closes it only when it is not null.
		/// </summary>
		Stream m_Stream = null;
		/// <summary>
		/// Set by SetValue, RemoveValue and default-document creation, and cleared by OpenStorage.
		/// CloseStorage saves only when it is true.
		/// </summary>
		bool m_ContentsModified = false;
		#endregion
	}
}
