/*
 * Loads protocol decoders from plugin DLLs once per process, decodes raw packet bytes with them,
 * and turns decoded packets into the text of packet list cells. The private constructor, reached
 * through GetInstance, reads the plugin folder from a registry value under LocalMachine and asks
 * the user with a file dialog when that folder does not exist. It then loads each DLL there,
 * creates an instance of each concrete IAnalyzerProtocol class and stores the instances in the
 * static Protocols array. Once all are loaded, each protocol receives a table of all protocols
 * keyed by name. GetDecodedPacket and the display-format setters find protocols by name in that
 * array. GetField reads values from a DecodedPacket and uses the PacketCache to compute timestamps
 * relative to the previous row.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using Microsoft.Win32;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication.PCIEGen1Ex
{
    /// <summary>
    /// Class file that implements the protocol handling. Compiles a
    /// list of all the protocols in the directory. Provides bits for views etc.
    /// </summary>
    public class ProtocolHelper
    {
        /// <summary>
        /// Subkey of LocalMachine that is opened for writing and created when absent. Its
        /// ProtocolDirectory value locates the plugins.
        /// </summary>
        private const string REGKEY = "Software\\Agilent\\Agilent E2960 Serial Protocol Tester XC";

        /// <summary>
        /// Shared by every caller and filled once by the constructor. It is null until loading has
        /// run, and it becomes an empty array when the user cancels the folder dialog.
        /// </summary>
        private static IAnalyzerProtocol[] Protocols = null;
        /// <summary>
        /// Created lazily by GetInstance with a plain null check.
        /// </summary>
        private static ProtocolHelper theInstance = null;


        private ProtocolHelper()
        {
            // Guards the plugin scan, so the registry access, the dialog and the DLL loading run
            // at most once.
            if (Protocols == null)
            {
                IAnalyzerProtocol prot;
                ArrayList arrProts = new ArrayList();

                //load the registry
                RegistryKey subkey = Registry.LocalMachine.OpenSubKey(REGKEY, true);

                // Creating the key on first run gives the later SetValue and Close calls a key to
                // work on.
                if (subkey == null)
                {
                    subkey = Registry.LocalMachine.CreateSubKey(REGKEY);
                }
                //see if we know where the protocols are
                string majorPath = (string)subkey.GetValue("ProtocolDirectory") + "\\Protocols";
                FileDialog fileDialog;
                // The dialog is shown whenever the composed folder does not exist on disk.
                if ((majorPath == null) || (!Directory.Exists(majorPath)))
                {
                    fileDialog = new OpenFileDialog();
                    fileDialog.AddExtension = false;
                    // Only the folder has to exist, so the user may pick any file or type a name
                    // inside the wanted folder.
                    fileDialog.CheckFileExists = false;
                    fileDialog.CheckPathExists = true;
                    fileDialog.DefaultExt = ".dll";
                    fileDialog.Filter = "Protocol-Classes|*.dll";
                    fileDialog.FilterIndex = 0;
                    fileDialog.Title = "Choose directory containing protocol classes...";
                    if (fileDialog.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                    {
                        // The user picks any file, and the folder containing it is used for
                        // loading; the folder above it, to which "\\Protocols" is appended, is
                        // written back as ProtocolDirectory.
                        majorPath = Directory.GetParent(fileDialog.FileName).FullName;
                        subkey.SetValue("ProtocolDirectory", Directory.GetParent(majorPath).FullName);
                    }
                    else
                    {
                        MessageBox.Show(Form.ActiveForm, "This program cannot function without plugins!");
                        // Application.Exit only asks the message loops to close and then returns.
                        // For that reason Protocols is set to an empty array, so later lookups
                        // find nothing instead of failing on a null array.
                        Application.Exit();
                        subkey.Close();
                        Protocols = new IAnalyzerProtocol[0];
                        return;
                    }
                }

                //now find the files in the directory
                string[] assemblies = Directory.GetFiles(majorPath, "*.dll");
                // The key is closed before any DLL is loaded, and it is not reused after this
                // point.
                subkey.Close();

                // Protocols keyed by name. A later duplicate name overwrites the earlier entry
                // here, while the array keeps both instances.
                Hashtable protocols = new Hashtable();

                foreach (string assName in assemblies)
                {
                    try
                    {

                        // Every DLL in the folder is loaded. ReflectionTypeLoadException and a DLL
                        // that is not a .NET assembly are ignored; other load errors leave the
                        // constructor.
                        Assembly a = Assembly.LoadFrom(assName);

                        // GetTypes throws ReflectionTypeLoadException when some type in the DLL
                        // cannot be loaded. In that case the whole DLL is skipped, although
                        // protocols found in earlier DLLs stay in the list.
                        foreach (Type classType in a.GetTypes())
                        {
                            // Classes that are not abstract are matched by full interface name.
                            // Each one needs a public parameterless constructor for CreateInstance.
                            if (classType.IsClass && !classType.IsAbstract && classType.GetInterface("Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses.IAnalyzerProtocol") != null)
                            {
                                // One instance is created per matching class, and all decoding for
                                // that protocol name goes through this instance.
                                prot = (IAnalyzerProtocol)Activator.CreateInstance(classType);

                                arrProts.Add(prot);

                                // With two protocols named "X", the table keeps the second while
                                // GetProtocol, which scans the array, returns the first.
                                protocols[prot.Name] = prot;
                            }
                        }
                    }
                    catch (ReflectionTypeLoadException)
                    {
                        //just ignore .dlls, we aren't interested in
                    }
                    catch (BadImageFormatException)
                    {
                    }
                }


                // Copies the instances into the array in load order, which is the order
                // GetProtocol and ParseSinglePacket search.
                Protocols = new IAnalyzerProtocol[arrProts.Count];
                arrProts.CopyTo(Protocols);

                // SetProtocols is called only after the loop, so every protocol receives the
                // complete name table rather than a partial one.
                foreach (IAnalyzerProtocol p in Protocols)
                {
                    p.SetProtocols(protocols);
                }
                // The array is never null at this point, so this branch fires only when no plugin
                // class was found.
                if (Protocols == null || Protocols.Length == 0)
                {
                    MessageBox.Show("Error: No protocols are installed", "Error: no protocols");
                }
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns></returns>
        public static ProtocolHelper GetInstance()
        {
            if (theInstance == null)
                theInstance = new ProtocolHelper();

            return theInstance;
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        public static void Init()
        {
            // Forces the plugin loading, and any folder dialog, to happen when Init is called
            // instead of at the first decode.
            GetInstance();
        }
 
        /// <summary>
        /// Gets the decoded packet.
        /// </summary>
        /// <param name="packetNr">The packet nr.</param>
        /// <param name="data">The packet.</param>
        /// <param name="mask">The mask.</param>
        /// <param name="port">The port.</param>
        /// <param name="protocolName">Name of the protocol used to parse the packet.</param>
        /// <param name="variables">Protocol variables to aid analyzing.</param>
        /// <returns>The decoded packet.</returns>
        public DecodedPacket GetDecodedPacket(long packetNr, byte[] data, byte[] mask, byte port, string protocolName, Hashtable variables)
        {
            // The timestamp and transmit time are passed as 0, and data underrun is ignored.
            return ParseSinglePacket(protocolName, data, mask, port, 0, 0, packetNr, true, variables);
        }

        /// <summary>
        /// Gets the protocol.
        /// </summary>
        /// <param name="protocolName">Name of the protocol.</param>
        /// <returns>The protocol.</returns>
        public IAnalyzerProtocol GetProtocol(string protocolName)
        {
            // A linear search in load order where the first match wins. An unknown name returns
            // null.
            foreach (IAnalyzerProtocol p in Protocols)
            {
                if (p.Name == protocolName)
                    return p;
            }
            
            return null;
        }


        
        /// <summary>
        /// Sets the display format.
        /// </summary>
        /// <param name="protocolName">Name of the protocol.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="displayType">Type of the display.</param>
        public void SetDisplayFormat(string protocolName, string fieldName, DisplayTypes displayType)
        {
            IAnalyzerProtocol p = GetProtocol(protocolName);
            
            // An unknown protocol name is ignored without an error.
            if (p != null)
                p.SetDisplayFormat(fieldName, displayType);
        }
        
        /// <summary>
        /// Sets the display formats.
        /// </summary>
        /// <param name="protocolName">Name of the protocol.</param>
        /// <param name="displayFormats">The display formats.</param>
        public void SetDisplayFormats(string protocolName, Hashtable displayFormats)
        {
            IAnalyzerProtocol p = GetProtocol(protocolName);
            
            if (p != null)
            {
                foreach (string fieldName in displayFormats.Keys)
                    p.SetDisplayFormat(fieldName, (DisplayTypes)displayFormats[fieldName]);
            }
        }
        
        
        /// <summary>
        /// Gets the field.
        /// </summary>
        /// <param name="dp">The decoded packet</param>
        /// <param name="packetCache">The packet cache</param>
        /// <param name="index">The index</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="timeFormat">The time format.</param>
        /// <returns>The field</returns>
        public string GetField(DecodedPacket dp, PacketCache packetCache, int index, string fieldName, int timeFormat)
        {
            string retval;
            
            try
            {
                
                // The fixed column names are handled first, and any other name is looked up as a
                // field of the decoded packet.
                switch (fieldName)
                {
                    case ("Line No"):
                        // Line No is the row's position in the cache, not the packet's own number.
                        retval = index.ToString();
                        break;
                        
                    case ("Record No"):
                        retval = dp.PacketNr.ToString();
                        break;
                    
                    case ("Count"):
                        retval = dp.Count.ToString();
                        break;
                     
                    case ("Size (Bytes)"):
                        // Uses integer division, so a Length of 100 shows as 12.
                        retval = (dp.Length / 8).ToString();
                        break;
                     
                    case ("Rel. Timestamp"):
                        long prevTime = 0, curTime = 0;
                        try
                        {   
                            curTime = dp.Timestamp;
                            prevTime = curTime;
                            
                            // Every row after row 0 is measured against the previous row, so row 0
                            // shows 0. A failed timestamp read also yields 0.
                            if (index > 0)
                            {
                                // Example: if row 3 has a timestamp of 1,500 and row 2 has 1,200,
                                // then row 3 shows 300.
                                prevTime = packetCache[index-1].DecodedPacket.Timestamp;
                            }
                        }
                        catch (Exception) { };
                        
                        retval = FormatTimestamp(curTime - prevTime, timeFormat);
                        break;
                        
                    case ("Timestamp"):
                        long t = 0;
                        try
                        {
                            t = dp.Timestamp;
                        }
                        catch (Exception) { };

                        // A packet whose timestamp cannot be read shows time 0 in the chosen
                        // format.
                        retval = FormatTimestamp(t, timeFormat);
                        break;
                    
                    default:
                        // ulong.MaxValue marks a field that the packet does not have, and such a
                        // cell is left empty.
                        ulong fieldId = dp.IDforField(fieldName);
                        
                        if (fieldId != ulong.MaxValue)
                        {
                            DataTransport field = dp.GetField(fieldId);

                            // Only fields located in HEADER or INFO are shown in the list, and
                            // fields in any other location give an empty cell.
                            if (field.Location == DisplayLocations.HEADER || field.Location == DisplayLocations.INFO)
                            {
                                // The value's description is preferred when it is present, and the
                                // raw value is shown otherwise.
                                if (field.ValueDescription.Length > 0)
                                    retval = field.ValueDescription;
                                else
                                    retval = field.Value;
                            }
                            else
                            {
                                retval = "";
                            }
                        }
                        else
                        {
                            retval = "";
                        }
                        break;
                }
            }
            catch
            {
                // Any exception raised while building the cell gives an empty string instead of
                // reaching the caller.
                retval = "";
            }


            return retval;
        }


        /// <summary>
        /// Finds the named protocol in load order, has it process the bytes and then reads back its
        /// result. An unknown name returns null, which PacketCacheData then stores as its packet.
        /// </summary>
        private DecodedPacket ParseSinglePacket(string protocolName, byte[] data, byte[] mask, byte port, long timestamp, long xmitTime, long packetNr, bool ignoreDataUnderrun, Hashtable variables)
        {
            IAnalyzerProtocol proto = null;		
            string padding = "";
            
		    // Builds a string of 64 '0' characters that is passed to ProcessPacket.
		    while (padding.Length < (64))
		    {
		        padding = ("0" + padding);
		    }		

            for (int i = 0; i < Protocols.Length; i++)
            {
                proto = Protocols[i];

                if (proto.Name == protocolName)
                {
                    // Convert.ToInt32 throws OverflowException for packet numbers outside the
                    // Int32 range, such as 3,000,000,000.
                    proto.ProcessPacket(data, mask, port, timestamp, xmitTime, Convert.ToInt32(packetNr), 1, padding, ignoreDataUnderrun, variables);
                    // The result is read right after ProcessPacket, so it is the packet this
                    // protocol instance has just processed.
                    return proto.GetDecodedPacket();
                }
            }
            
            return null;
        }
        
        
        private string FormatTimestamp(long timens, int timeFormat)
        {
            string sign;
            long timeus, timems, tims, timem, timeh;
            
            switch (timeFormat)
            {
                case (int)eTimeFormatModes.ns:
                // An unknown format value falls back to plain nanoseconds with group separators,
                // for example 1234567 becomes "1,234,567" under a culture that uses commas.
                default:
                    return String.Format("{0:n0}", timens);
                
                case (int)eTimeFormatModes.h_m_s_ms_us_ns:
                    sign = "";
                    
                    if (timens < 0)
                        sign = "-";
                                
                    // Math.Abs throws OverflowException for long.MinValue. The sign is split off
                    // first, so every field below is formatted as a non-negative value.
                    timens = Math.Abs(timens);
                    
                    timeus = Math.Abs(timens / 1000L);
                    timems = timeus / 1000L;
                    tims = timems / 1000L;
                    timem = tims / 60L;
                    timeh = timem / 60L;
                    
                    return String.Format(sign + "{0:d}:{1:d2}:{2:d2}.{3:d3}.{4:d3}.{5:d3}", 
                        timeh, (timem % 60), (tims % 60), (timems % 1000), (timeus % 1000), (timens % 1000));
                                    
                // Each unit is truncated, not rounded, so 1,999 ns shows as "0:00:00.000.001".
                case (int)eTimeFormatModes.h_m_s_ms_us:
                    sign = "";
                    
                    if (timens < 0)
                        sign = "-";
                                
                    timens = Math.Abs(timens);
                    
                    timeus = timens / 1000L;
                    timems = timeus / 1000L;
                    tims = timems / 1000L;
                    timem = tims / 60L;
                    timeh = timem / 60L;
                    
                    return String.Format(sign + "{0:d}:{1:d2}:{2:d2}.{3:d3}.{4:d3}",
                         timeh, (timem % 60), (tims % 60), (timems % 1000), (timeus % 1000));
                    
                // Example: 90,500,000,000 ns gives 90,500 ms and 90 s, which shows as
                // "0:01:30.500".
                case (int)eTimeFormatModes.h_m_s_ms:
                    sign = "";
                    
                    if (timens < 0)
                        sign = "-";
                                
                    timens = Math.Abs(timens);
                    
                    timeus = timens / 1000L;
                    timems = timeus / 1000L;
                    tims = timems / 1000L;
                    timem = tims / 60L;
                    timeh = timem / 60L;
                    
                    return String.Format(sign + "{0:d}:{1:d2}:{2:d2}.{3:d3}",
                        timeh, (timem % 60), (tims % 60), (timems % 1000));
                    
                case (int)eTimeFormatModes.m_s_ms_us_ns:
                    sign = "";
                    
                    if (timens < 0)
                        sign = "-";
                        
                    timens = Math.Abs(timens);

                    timeus = timens / 1000L;
                    timems = timeus / 1000L;
                    tims = timems / 1000L;
                    timem = tims / 60L;
                    
                    return String.Format(sign + "{0:d2}:{1:d2}.{2:d3}.{3:d3}.{4:d3}", timem, (tims % 60),
                        (timems % 1000), (timeus % 1000), (timens % 1000));
            }
        }   
    }
}
