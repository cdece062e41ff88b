using System;
using System.Collections;
using System.Windows.Forms;

using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication.PCIEGen1Ex
{
    /// <summary>
    /// Holds the decoded packet.
    /// </summary>
    public class PacketCacheData
    {
        /// <summary>
        /// Decoding runs once, in the constructor. Later display format changes alter fields of
        /// this stored packet.
        /// </summary>
        DecodedPacket decodedPacket;
        object auxData;
        
        /// <summary>
        /// Gets the decoded packet.
        /// </summary>
        /// <value>The decoded packet.</value>
        public DecodedPacket DecodedPacket
        {
            get
            {
                return decodedPacket;
            }
        }
        
        /// <summary>
        /// Gets the aux data.
        /// </summary>
        /// <value>The aux data.</value>
        public object AuxData
        {
            get
            {
                return auxData;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PacketCacheData"/> class.
        /// </summary>
        /// <param name="auxData">The aux data.</param>
        /// <param name="packetNr">The packet nr.</param>
        /// <param name="data">The data.</param>
        /// <param name="protocolName">Name of the protocol.</param>
        /// <param name="variables">The variables.</param>
        public PacketCacheData(object auxData, long packetNr, byte[] data, string protocolName, Hashtable variables)
            : this(auxData, packetNr, data, null, 0, protocolName, variables)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PacketCacheData"/> class.
        /// </summary>
        /// <param name="auxData">The aux data.</param>
        /// <param name="packetNr">The packet nr.</param>
        /// <param name="data">The data.</param>
        /// <param name="mask">The mask.</param>
        /// <param name="port">The port.</param>
        /// <param name="protocolName">Name of the protocol.</param>
        /// <param name="variables">The variables.</param>
        public PacketCacheData(object auxData, long packetNr, byte[] data, byte[] mask, byte port, string protocolName, Hashtable variables)
        {
            ProtocolHelper pHelper = ProtocolHelper.GetInstance();
            
            // This yields null when no loaded protocol has that name, and the display format
            // methods then throw. The short constructor passes a null mask and port 0.
            decodedPacket = pHelper.GetDecodedPacket(packetNr, data, mask, port, protocolName, variables);
            
            // auxData is stored as given and only handed back through AuxData.
            this.auxData = auxData;
        }
        
        /// <summary>
        /// Sets the display format.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="displayType">Type of the display.</param>
        public void SetDisplayFormat(string fieldName, DisplayTypes displayType)
        {
            ulong fid = decodedPacket.IDforField(fieldName);
            
            // IDforField returns ulong.MaxValue for an unknown name, so such fields are skipped
            // silently.
            if (fid != ulong.MaxValue)
                decodedPacket.GetField(fid).DisplayType = displayType;
        }
        
        /// <summary>
        /// Sets the display formats.
        /// </summary>
        /// <param name="displayFormats">The display formats.</param>
        public void SetDisplayFormats(Hashtable displayFormats)
        {
            ulong fid;
        
            // Keys must be strings and values must be DisplayTypes. Otherwise the loop or the cast
            // throws partway, leaving the earlier fields already changed.
            foreach (string fieldName in displayFormats.Keys)
            {
                fid = decodedPacket.IDforField(fieldName);

                if (fid != ulong.MaxValue)
                    decodedPacket.GetField(fid).DisplayType = (DisplayTypes)displayFormats[fieldName];
            }
        }
    }
}
