using System;
using System.Text.RegularExpressions;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    /// <summary>
    /// MRU Configuration Files - The File and the Save Mode go together ie   \file1b,Open
    /// This requires the usage of special routines on the MRU list in order to search items
    /// </summary>
    public class CagMRUConfigFileModel : CagMRUFileModel
    {
        #region Constructor

        public CagMRUConfigFileModel(string strInternalModelName, string sectionPath)
            : base(strInternalModelName, sectionPath)
        {

        }


        #region	because	of the	object	so	duplicate	keys	wont	work
        public void Add(string file, string saveMode)
        {
            // Joined as "path,saveMode" so RemoveFile can split on the comma.
            string combinedString = file + "," + saveMode;

            Add(combinedString);
        }
        public override void RemoveFile(string combinedString)
        {
            // Only the path part, split[0], is compared, so any save mode, or none at all, still
            // matches.
            string[] split = Regex.Split(combinedString, ",");
            int index = 0;

            foreach (string mru in m_MruList)
            {
                string[] currentSplit = Regex.Split(mru, ",");
                if (split[0] == currentSplit[0])
                {
                    // Returning right after RemoveAt is what keeps this legal, since changing the
                    // list and then stepping the foreach would throw; it also means only the first
                    // entry with a matching path goes.
                    m_MruList.RemoveAt(index);
                    return;
                }
                index++;
            }

        }
        #endregion

        #endregion
    }

}
