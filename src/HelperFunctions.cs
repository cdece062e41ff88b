/************************************************************************************************
 * HelperFunctions.cs
 * 
 *      This file contains the implementation of class HelperFunctions. The functions in this class
 * grab the packet record line for the underlying physical interface. The file also contains
 * class MetricsField, which is used to implement the fields of the metrics view.
 * 
 ***********************************************************************************************/

using System;
using System.Collections;
using System.Drawing;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    public class HelperFunctions
    {
        /// <summary>
        /// Returns the plugin for the module type of the first source handle that the port
        /// collection reports for the protocol. It returns null when the model is null or the
        /// protocol has no source handles.
        /// </summary>
        public static IAnalyzerHardware GetHardwarePlugin(CagPortCollectionModel portCollectionModel, string protocolName)
        {
            if (portCollectionModel == null)
            {
                return null;
            }

            ArrayList arrSourceHandles = portCollectionModel.GetProtocolSourceHandles(protocolName);

            if (arrSourceHandles.Count > 0)
            {
                // The return inside the loop ends it on the first element, so any later handles
                // are never looked at.
                foreach (int viSrcHandle in arrSourceHandles)
                {

                    CagPortModel portModel = portCollectionModel.GetPortModel(viSrcHandle);
                    // The plugin is looked up by the string form of the port's module type,
                    // through the plugin manager's single instance.
                    return CagPluginMgr.GetInstance().GetPlugin(portModel.ModuleType.ToString());

                }                
            }

            return null;
        }

        public static byte[] GetFieldRawValue(DecodedPacket decodedPacket, string fieldName)
        {
            // ulong.MaxValue is the value that marks a field the packet does not have, so null
            // comes back both for an unknown name and for a field with no transport.
            ulong id = decodedPacket.IDforField(fieldName);
            if (id != ulong.MaxValue)
            {
                DataTransport dataTransport = decodedPacket.GetField(id);
                if (dataTransport != null)
                    return dataTransport.RawValue;
            }
            return null;
        }

        public static string GetFormattedTimeStr(long timens_p, eTimeFormatModes TimeMode, long origin)
        {
            long timens = timens_p - origin;
            string TimeStr = "";

            switch (TimeMode)
            {
                case eTimeFormatModes.ns:
                    TimeStr = String.Format("{0:n0}", timens);
                    break;
                case eTimeFormatModes.h_m_s_ms_us:
                    {
                        long us, ms, s, m, h;

                        string isNeg = "";
                        // The sign is taken off and printed once in front, because C# % keeps the
                        // dividend's sign and would otherwise put a minus on every unit of a
                        // negative span.
                        if (timens < 0L)
                            isNeg = "-";
                        timens = Math.Abs(timens); // take out neg sign if any

                        // Integer division truncates rather than rounds, so 1,999 ns shows as 1
                        // us. The nanosecond remainder is dropped in this mode.
                        us = Math.Abs(timens / 1000);
                        ms = us / 1000;
                        s = ms / 1000;
                        m = s / 60;
                        h = m / 60;

                        // Hours are neither padded nor wrapped at 24, so 90,000 s prints as
                        // "25:00:00.000.000".
                        TimeStr = isNeg + String.Format("{0:d}:{1:d2}:{2:d2}.{3:d3}.{4:d3}", h, m % 60, s % 60, ms % 1000, us % 1000);
                    }
                    break;
                case eTimeFormatModes.h_m_s_ms_us_ns:
                    {
                        long ns, us, ms, s, m, h;

                        string isNeg = "";
                        if (timens < 0L)
                            isNeg = "-";
                        timens = Math.Abs(timens); // take out neg sign if any

                        ns = timens % 1000;
                        us = timens / 1000;
                        ms = us / 1000;
                        s = ms / 1000;
                        m = s / 60;
                        h = m / 60;

                        TimeStr = isNeg + String.Format("{0:d}:{1:d2}:{2:d2}.{3:d3}.{4:d3}.{5:d3}", h, m % 60, s % 60, ms % 1000, us % 1000, ns % 1000);

                    }
                    break;

                case eTimeFormatModes.h_m_s_ms:
                    {
                        long us, ms, s, m, h;

                        string isNeg = "";
                        if (timens < 0L)
                            isNeg = "-";
                        timens = Math.Abs(timens); // take out neg sign if any

                        us = Math.Abs(timens / 1000);
                        ms = us / 1000;
                        s = ms / 1000;
                        m = s / 60;
                        h = m / 60;

                        TimeStr = isNeg + String.Format("{0:d}:{1:d2}:{2:d2}.{3:d3}", h, m % 60, s % 60, ms % 1000);
                    }
                    break;
                case eTimeFormatModes.m_s_ms_us_ns:
                    {
                        long ns, us, ms, s, m, h;

                        string isNeg = "";
                        if (timens < 0L)
                            isNeg = "-";
                        timens = Math.Abs(timens); // take out neg sign if any

                        ns = timens % 1000;
                        us = timens / 1000;
                        ms = us / 1000;
                        s = ms / 1000;
                        m = s / 60;

                        TimeStr = isNeg + String.Format("{0:d2}:{1:d2}.{2:d3}.{3:d3}.{4:d3}", m, s % 60, ms % 1000, us % 1000, ns % 1000);

                    }
                    break;

                case eTimeFormatModes.engineering:
                    {
                        // SmartTimeFormat handles the sign itself, so timens is passed on with its
                        // sign.
                        TimeStr = SmartTimeFormat(timens);
                    }
                    break;

                // Any mode not listed falls back to the plain grouped nanosecond count, the same
                // as ns.
                default:
                    TimeStr = String.Format("{0:n0}", timens);
                    break;
            }

            return TimeStr;
        }

        /// <summary>
        /// Picks the largest unit up to seconds by dividing by 1000 while the value is above 1000.
        /// Each unit's decimal count keeps the shown precision at one nanosecond. Example:
        /// 1,500,000 becomes 1,500 and then 1.5, so i is 2 and the result is "1.500000 ms". Exactly
        /// 1000 stays "1,000 ns" because the test is strict.
        /// </summary>
        public static string SmartTimeFormat(long timens)
        {
            double d = (double)timens;
            string TimeStr = "";

            string[] suffix = { "ns", "us", "ms", "s" };
            string[] format = { "N0", "N3", "N6", "N9" };

            int i = 0;
            bool isNeg = false;
            if (d < 0) {
                isNeg = true;
                d = -d;
            }
            while (d > 1000)
            {
                d /= 1000;
                i++;

                // Capping i at 3 keeps it inside both arrays. Large values stay in seconds, so
                // 5,000,000,000,000 gives "5,000.000000000 s".
                if (i >= 3) break;
            }

            if (isNeg) TimeStr += "-";

            TimeStr += d.ToString(format[i]) + " " + suffix[i];
            return TimeStr;
        }

        // Access Protocol Wrapper DLL's to obtain field string for the current packet record.
        // dp - Decoded packet
        // df - CagDecodeField
        public static string ObtainFieldFromDecodedPacket(DecodedPacket dp, CagDecodeField df, long prevTimeStamp, ref string ErrorString, ProtocolWrapper wrapper, eTimeFormatModes timeFormat, long timeStampOrigin)
        {
            // val stays empty when no branch sets it, for example an unknown field, a time format
            // that throws, or a field not placed in a metrics location.
            string val = "";

            // Handle built-in fields
            if (df.FieldString == "Line No")
            {
                // Line No and Record No both show the packet number.
                val = dp.PacketNr.ToString();
            }
            else if (df.FieldString == "Channel")
            {
                val = wrapper.GetChannelName(dp.SourceHandle, dp.Port); // Obtain channel name off dp and wrapper
            }
            else if (df.FieldString == "Record No")
            {
                val = dp.PacketNr.ToString();
            }
            else if (df.FieldString == "Count")
            {
                val = dp.Count.ToString();
            }
            else if (df.FieldString == "Size (Bytes)")
            {
                // Dividing Length by 8 gives the shown byte count. Integer division drops any
                // remainder, so 100 gives 12.
                val = (dp.Length / 8).ToString();
            }
            else if (df.FieldString == "LinkSpeed")
            {
                // These three fields are read from the packet's overhead by the wrapper, using the
                // column's field string as the name.
                val = wrapper.GetFieldVal(dp.Overhead, df.FieldString);
            }
            else if (df.FieldString == "ChannelBonded")
            {
                val = wrapper.GetFieldVal(dp.Overhead, df.FieldString);
            }
            else if (df.FieldString == "Electrical Idle")
            {
                val = wrapper.GetFieldVal(dp.Overhead, df.FieldString);
            }
            else if (df.FieldString == "Timestamp")
            {
                // Any exception is swallowed here, so a failed format leaves the cell empty.
                try
                {
                    val = GetFormattedTimeStr(dp.Timestamp, timeFormat, timeStampOrigin);
                }
                catch (Exception e)
                {
                }
            }
            else if (df.FieldString == "Rel. Timestamp")
            {
                long baseTimestamp, packetTimestamp;
                baseTimestamp = packetTimestamp = 0;
                try
                {
                    baseTimestamp = packetTimestamp = dp.Timestamp;
                    // long.MinValue stands for no previous packet. Then the base equals the
                    // packet's own timestamp and the delta is 0. Example: previous 1,000 and
                    // current 1,250 format 250 with origin 0.
                    if (prevTimeStamp != long.MinValue)
                    {
                        baseTimestamp = prevTimeStamp;
                    }
                    val = GetFormattedTimeStr(packetTimestamp - baseTimestamp, timeFormat, 0);
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                // Every other field string is looked up by name in the decoded packet.
                ulong id = dp.IDforField(df.FieldString);
                if (id != ulong.MaxValue)
                {
                    DataTransport dataTransport = dp.GetField(id);

                    // Handle duration/interfarme.
                    // Duration's raw value is six bytes of raw binary value.
                    if (df.FieldString == "Duration" || df.FieldString == "First DWord Latency")
                    {
                        // The raw bytes are turned into a time value and formatted like a
                        // timestamp with no origin.
                        long timeData = (long)GlobalFunctions.byteArrayToTimestamp(dataTransport.RawValue, 0, true);
                        try
                        {
                            val = GetFormattedTimeStr(timeData, timeFormat, 0);                            
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else
                    {
                        // Display type of the passed column model takes precedence over the display type set in the decoded packet taken from Swizzler.
                        // This is to make Summary packet works(since Swizzler does not support hierarchy view)
                        if (df.DisplayType != DisplayTypes.Unset)
                            dataTransport.DisplayType = df.DisplayType;

                        // ErrorString is written back through ref only on this path; all other
                        // branches leave the caller's value as it was.
                        ErrorString = dataTransport.Error;

                        // Only fields whose location includes metrics produce text. A non-empty
                        // value description wins over the plain value.
                        if (dataTransport.Location == DisplayLocations.SequenceAndMetrics ||
                            dataTransport.Location == DisplayLocations.ListingOrDetailsOrSummaryAndMetrics)
                        {
                            if (dataTransport.ValueDescription.Length > 0) val = dataTransport.ValueDescription;
                            else val = dataTransport.Value;
                        }
                    }
                }
            }

            return val;
        }

        // Try and obtain the proper formatting based on the data type
        public static string FormatDataType(object objVal, FieldDataType dataType, eTimeFormatModes timeFormat)
        {
            // Each unboxing cast must match the exact boxed type, so a boxed int passed as Int64
            // throws InvalidCastException. Data types without a case return an empty string.
            string strValue = "";
            switch (dataType)
            {
                case FieldDataType.Byte:
                    strValue = ((byte)objVal).ToString();
                    break;

                case FieldDataType.Int16:
                    strValue = ((short)objVal).ToString();
                    break;

                case FieldDataType.Int32:
                    strValue = ((Int32)objVal).ToString();
                    break;

                case FieldDataType.Int64:
                    strValue = ((Int64)objVal).ToString();
                    break;

                case FieldDataType.Percentage:
                    // "##0.00" always shows two decimals, so 12.3 becomes "12.30 %".
                    strValue = ((double)objVal).ToString("##0.00") + " %";
                    break;

                case FieldDataType.ByteSpeed:
                    strValue = FormatBytes((double)objVal) + "/sec";
                    break;

                case FieldDataType.String:
                    strValue = objVal.ToString();
                    break;

                case FieldDataType.TimeStamp:
                    // Timestamps are formatted with origin 0, so the value is shown as given.
                    strValue = GetFormattedTimeStr((long)objVal, timeFormat, 0);
                    break;
            }
            return strValue;
        }

        /// <summary>
        /// Scales by powers of 1024 and picks the matching suffix. Example: 1,572,864 is at least
        /// 1024*1024 and below 1024^3, so it is divided by 1,048,576 and shown as "1.50 MBytes".
        /// </summary>
        public static string FormatBytes(double bytes)
        {
            string suffix = " Bytes";

            if (bytes < (1024))
            {
                suffix = " Bytes";
            }
            else if (bytes < (1024 * 1024))
            {
                bytes /= 1024;
                suffix = " KBytes";
            }
            else if (bytes < (1024 * 1024 * 1024))
            {
                bytes /= (1024 * 1024);
                suffix = " MBytes";
            }
            else
            {
                bytes /= (1024 * 1024 * 1024);
                suffix = " GBytes";
            }

            return bytes.ToString("##0.00") + suffix;
        }
        //Combine the transaction fields of selected decode fielda and pass the list to Protocol Wrapper.
        public static void GetCombinedTransField(int sourceHandle, int transLevel, CagPacketColumnModel packetColumnModel, IAnalyzerHardware hwPlg, ref int transFieldUpper, ref int transFieldLower)
        {
            // Collects the field string of every decode field at transLevel across all columns, in
            // column order, and keeps duplicates.
            ArrayList transFieldStrArr = new ArrayList();
            CagDecodeFieldArrayList decodeFieldarrayList;
            foreach (CagColumn column in packetColumnModel.ColumnList)
            {
                if (column.HasFields(transLevel))
                {
                    decodeFieldarrayList = column.GetFields(transLevel);
                    foreach (CagDecodeField srcField in decodeFieldarrayList)
                    {
                        transFieldStrArr.Add(srcField.FieldString);
                    }
                }
            }

            // The plugin fills transFieldUpper and transFieldLower through ref from the combined
            // list.
            hwPlg.GetCombinedTransField(transFieldStrArr, transLevel, ref transFieldUpper, ref transFieldLower);
        }
    }


    #region Metrics plugin code
    // Abstract class to embed the fields in metrics view
    public abstract class MetricsField : FieldMetaInfo
    {
        /// <summary>
        /// The ref parameters let an implementation return a colour, a skip flag and a data type
        /// along with the value. The object and data type pair matches what FormatDataType takes.
        /// </summary>
        public abstract object GetValue(DecodedPacket decodedPacket, ref Color color, ref bool skip, ref FieldDataType dataType);

        /// <summary>
        /// The transaction level is handed straight to the FieldMetaInfo base constructor.
        /// </summary>
        public MetricsField(int transLevel)
            : base(transLevel)
        {

        }
    }

    #endregion
}
