/*
 * Finds, loads and hands out the analyzer protocol plug-ins through one shared instance. The first
 * GetInstance call runs the constructor. The constructor locates the Protocols folder from the
 * registry or from a file dialog, and makes one instance of every concrete class in its dlls that
 * implements IAnalyzerProtocol. It then gives each protocol a name-keyed table of all of them. The
 * other members only read the resulting array, to look protocols up by index or name, list their
 * names, or combine fixed column names with each protocol's field names.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    public sealed class CagProtocolMgr
    {
        /// <summary>
        /// Private, so instances come only from GetInstance.
        /// </summary>
        private CagProtocolMgr()
        {
            // this asks the user to find the directory containing the protocol dlls if
            //  the "ProtocolDirectory" registry value does not lead to an existing Protocols directory.
            //  if the user doesn't specify a directory, the application is told to exit
                        
            IAnalyzerProtocol prot;
            ArrayList protlist = new ArrayList();
            // The registry holds the parent folder, and "\Protocols" is always appended, so the
            // dialog below opens whenever that folder does not exist.
            String protdir = CagHKLMRegistryMgr.GetInstance().ReadFromRegistry(ANALYZER_SUBKEY, "ProtocolDirectory", "") + "\\Protocols";
            FileDialog dlg;
                        
            if (protdir == "" || !Directory.Exists(protdir))
            {
                dlg = new OpenFileDialog();
                dlg.AddExtension = false;
                dlg.CheckFileExists = false;
                dlg.CheckPathExists = true;
                dlg.DefaultExt = ".dll";
                dlg.Filter = "Protocol-Classes|*.dll";
                dlg.FilterIndex = 0;
                dlg.Title = "Choose directory containing protocol classes...";
                                
                if (dlg.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                {
                    // The dialog picks a file, and the folder that holds it becomes the plug-in
                    // folder. For example, picking C:\X\Protocols\a.dll gives C:\X\Protocols, and
                    // the registry keeps C:\X, the folder that "\Protocols" is appended to.
                    protdir = Directory.GetParent(dlg.FileName).FullName;
                    CagHKLMRegistryMgr.GetInstance().WriteToRegistry(ANALYZER_SUBKEY, "ProtocolDirectory", Directory.GetParent(protdir).FullName);
                }
                else
                {
                    MessageBox.Show(Form.ActiveForm, "This program cannot function without plugins!");
                    Application.Exit();
                    // Application.Exit does not stop this code from returning, so the empty array
                    // lets the members below use Length and foreach without meeting null.
                    m_Protocols = new IAnalyzerProtocol[0];
                    return;
                }
            }

            String[] files = Directory.GetFiles(protdir,"*.dll");

            // Maps each protocol's Name to its instance. A later class with the same Name replaces
            // the earlier entry here, but both stay in protlist.
            Hashtable protocols = new Hashtable();
                        
            Assembly myAssem;
            foreach(String each in files)
            {
                // A dll whose types cannot load, or that is not a .NET assembly, is skipped. Other
                // load or construction exceptions leave the constructor.
                try
                {
                    myAssem = Assembly.LoadFrom(each);
                    foreach(Type objtype in myAssem.GetTypes())
                    {
                        // The interface is matched by its full name as a string, not by a type
                        // reference.
                        if (objtype.IsClass && !objtype.IsAbstract && objtype.GetInterface("Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses.IAnalyzerProtocol") != null)
                        {
                            // Each matching class that is not abstract needs a public parameterless
                            // constructor. One instance is made per class.
                            prot = (IAnalyzerProtocol)Activator.CreateInstance(objtype);
                            protlist.Add(prot);
                            protocols[prot.Name] = prot;
                        }
                    }
                }
                catch (System.Reflection.ReflectionTypeLoadException)
                {
                }
                catch (BadImageFormatException)
                {
                }
            }

            // Array order follows the order GetFiles returns the dlls, then the order of types
            // within each assembly; index lookups and the name lists use this order.
            m_Protocols = new IAnalyzerProtocol[protlist.Count];
            protlist.CopyTo(m_Protocols);

            // The table is handed out only after every dll has been loaded, so each protocol sees
            // the full set, itself included.
            foreach(IAnalyzerProtocol each in m_Protocols)
            {
                each.SetProtocols(protocols);
            }

            // With no protocols found, this shows a message but does not exit; the manager stays
            // usable with an empty array.
            if (m_Protocols == null || m_Protocols.Length == 0)
            {
                MessageBox.Show("Error: No protocols are installed", "Error: no protocols");
            }
        }
        

        /// <summary>
        /// Builds the manager on the first call, which may show the dialogs above; later calls
        /// return the same object.
        /// </summary>
        public static CagProtocolMgr GetInstance()
        {
            if (instance == null)
            {
                instance = new CagProtocolMgr();
            }

            return instance;
        }
      
        public int NumProtocols
        {
            get { return m_Protocols.Length; }
        }
        
        public IAnalyzerProtocol[] Protocols
        {
            get { return m_Protocols; }
        }

        /// <summary>
        /// An index at or past the count gives null instead of throwing.
        /// </summary>
        public IAnalyzerProtocol GetProtocol(int index)
        {
            if (index < m_Protocols.Length)
            {
                return m_Protocols[index];
            }
            else
            {
                return null;
            }
        }
        
        public String[] ProtocolNames
        {
            get
            {
                ArrayList names = new ArrayList();
            
                foreach (IAnalyzerProtocol prot in m_Protocols)
                {
                    names.Add(prot.Name);
                }
                String[] strnames = new String[names.Count];
                names.CopyTo(strnames);
                return strnames;
            }
        }

        /// <summary>
        /// Spaces are turned into underscores on both sides, so "Foo Bar" finds a protocol named
        /// "Foo_Bar". The first match in array order wins, and no match gives null.
        /// </summary>
        public IAnalyzerProtocol GetProtocol(string protocolName)
        {
            foreach (IAnalyzerProtocol prot in m_Protocols)
            {
                if (prot.Name.Replace(" ","_") == protocolName.Replace(" ","_"))
                {
                    return prot;
                }
            }            
            return null;
        }
        /// <summary>
        /// Returns a new array on each call, listing the columns that are not tied to any one
        /// protocol.
        /// </summary>
        public String[] GlobalFieldNames
        {
            get { return (new String[] {"Channel", "Record No", "Count", "Size (Bytes)", "Timestamp", "Rel. Timestamp"}); }
        }

        /// <summary>
        /// The same columns as GlobalFieldNames, without "Rel. Timestamp" and in a different order.
        /// </summary>
        public String[] PresetFieldNames
        {
            get
            {
                ArrayList presetFieldsList = new ArrayList();
                presetFieldsList.Add("Channel");
                presetFieldsList.Add("Record No");
                presetFieldsList.Add("Timestamp");
                presetFieldsList.Add("Count");
                presetFieldsList.Add("Size (Bytes)");
                
                string[] presetFields = new string[presetFieldsList.Count];
                Array.Copy(presetFieldsList.ToArray(), presetFields, presetFieldsList.Count);
                return presetFields;
            }
        }

        public String[] AllPossibleFieldNames
        {
            get
            {
                ArrayList names = new ArrayList();

                names.Add("Channel");
                names.Add("Rel. Timestamp");
                names.Add("Record No");
                names.Add("Timestamp");
                names.Add("Count");
                names.Add("Size (Bytes)");
                
                for (int prot=0; prot< m_Protocols.Length; ++prot)
                {
                    names.AddRange(m_Protocols[prot].FieldNames);
                }
               
                // Sorting uses the default comparer and puts equal names next to each other.
                names.Sort();

                // remove dups
                for (int i=0; i<names.Count-1; ++i)
                {
                    for (int j=i + 1; j<names.Count; ++j)
                    {
                        if ( Object.Equals(names[i], names[j]) )
                        {
                            names.RemoveAt(j);
                            // Stepping j back after RemoveAt rechecks the item that slid into slot
                            // j. For example, with A, A, A and i=0, index 1 is removed twice,
                            // leaving only A.
                            --j;
                        }
                    }
                }
                
                String[] strnames = new String[names.Count];
                names.CopyTo(strnames);
                return strnames;
            }
        }
        
        
        /// <summary>
        /// Assigned only by the constructor.
        /// </summary>
        private IAnalyzerProtocol[] m_Protocols;
        static private CagProtocolMgr instance = null;
        /// <summary>
        /// Subkey under which CagHKLMRegistryMgr reads and writes ProtocolDirectory.
        /// </summary>
        const string ANALYZER_SUBKEY = @"\Applications\ProtocolAnalyzer";
    }

}
