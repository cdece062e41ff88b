/*
 * Keeps a most-recently-used list of file paths, newest first and capped at MaxMRULength entries,
 * and stores it through CagIsolatedStorageMgr under the section in m_SectionPath with the keys
 * MRU0, MRU1 and so on. The constructors that create the list also read it back from storage, so
 * entries last across runs. Add moves a path to the front, or inserts it there, and saves at once.
 * The display helpers turn a path into a menu label: they drop the directory when it equals
 * CurrentDir and shorten long text with the shell's PathCompactPathEx.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using Agilent.BRARENIA.SPT.Tools;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	public class CagMRUFileModel : CagModelBase
	{
        /// <summary>
        /// Starts as the process working directory. GetDisplayName compares each file's directory
        /// against it to decide whether to show only the file name.
        /// </summary>
        private string m_currentDirectory;

        /// <summary>
        /// Caps the list length and also sets how many MRUn keys ReadFromIsolatedStorage loads and
        /// SaveToIsolatedStorage clears. MaxMRULength keeps it at 1 or more.
        /// </summary>
        private int m_maxNumberOfFiles = 10;
        /// <summary>
        /// The character limit passed to PathCompactPathEx. MaxDisplayNameLength keeps it at 10 or
        /// more.
        /// </summary>
        private int m_maxDisplayLength = 60;
        protected string m_SectionPath = "MRU";

        /// <summary>
        /// Holds path strings, with index 0 the most recently added.
        /// </summary>
        protected ArrayList m_MruList;

        /// <summary>
        /// Writes into pszOut a copy of pszPath shortened with an ellipsis to fit cchMax
        /// characters, counting the terminating null. It returns false on failure. reserved is
        /// passed as 0.
        /// </summary>
        [DllImport("shlwapi.dll",
             CharSet= CharSet.Auto, SetLastError=false)]
        private static extern 
            bool PathCompactPathEx(
            StringBuilder pszOut, string pszPath, 
            int cchMax, int reserved);

        protected CagMRUFileModel()
        {
            m_MruList = new ArrayList();
            m_currentDirectory = Directory.GetCurrentDirectory();
            ReadFromIsolatedStorage();
        }

		public CagMRUFileModel(string strInternalModelName)
            : base(strInternalModelName)
		{
            m_MruList = new ArrayList();
            m_currentDirectory = Directory.GetCurrentDirectory();
            ReadFromIsolatedStorage();
		}

        public CagMRUFileModel(string strInternalModelName, string sectionPath)
            : base(strInternalModelName)
        {
            // This must be set before ReadFromIsolatedStorage, so the list loads from the given
            // section rather than the default "MRU".
            m_SectionPath = sectionPath;
            m_MruList = new ArrayList();
            m_currentDirectory = Directory.GetCurrentDirectory();
            ReadFromIsolatedStorage();
        }

		public CagMRUFileModel(CagMRUFileModel rhs)
			: base(rhs)
		{ 
			Copy(rhs); 
		}

		public void Copy(CagMRUFileModel rhs)
		{
		}

		public void ShallowAssignment(
			CagMRUFileModel lhs,
			CagMRUFileModel rhs)
		{
			if (lhs != rhs)
			{
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			}
		}

		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			CagMRUFileModel lhsObj = (CagMRUFileModel)lhs;
			CagMRUFileModel rhsObj = (CagMRUFileModel)rhs;

			if (lhsObj != rhsObj)
			{
				lhsObj.Copy(rhsObj);
				base.ShallowAssignment(lhsObj, rhsObj);
			}
		}

		public override CagModelBase PolymorphicClone(bool bCopyModelData) 
		{  
			if (bCopyModelData)
				return new CagMRUFileModel(this);
			else
				return new CagMRUFileModel(m_strInternalModelName);
		}

        /// <summary>
        /// Removing any earlier copy first means re-adding a path moves it to the front instead of
        /// duplicating it. Saving right after keeps storage in step with every add.
        /// </summary>
        public void Add(string file)
        {
            
            RemoveFile(file);

            // Only a new path can reach the cap here. With a cap of 10 and ten entries, a new path
            // drops index 9 and is inserted at 0. Re-adding the entry at index 4 removes it,
            // leaves nine entries and puts it back at 0.
            if (m_MruList.Count == m_maxNumberOfFiles)
            {
                m_MruList.RemoveAt(m_maxNumberOfFiles-1);
            }
            this.m_MruList.Insert(0, file);
            SaveToIsolatedStorage();
        }

        public string GetShortDisplayName(string longName, int maxLen) 
        {
           
            // maxLen counts characters including the terminator. The buffer is made larger than
            // that so the shortened text always fits. If the call fails, the name is returned
            // unchanged.
            StringBuilder buffer = new StringBuilder(maxLen+maxLen+2);

            if (PathCompactPathEx(buffer,longName, maxLen, 0)) 
            {
                return buffer.ToString();
            } 
            else
            {
                return longName;
            }
        }

        public string GetDisplayNameEx(Control ctrl, string fullName)
        {
            SizeF sz;
            using (Graphics gfx = ctrl.CreateGraphics())
            {
  
                // The width is measured in the menu font, using a Graphics object from ctrl that
                // is disposed right after.
                sz = gfx.MeasureString(fullName, SystemInformation.MenuFont);
            }

            // The text is shortened only when its width plus a 100-pixel margin exceeds the
            // primary monitor. For example, 1900 px of text on a 1920 px screen gives 2000 > 1920
            // and is shortened, while 1700 px is returned whole.
            if (sz.Width + 100 > SystemInformation.PrimaryMonitorSize.Width)
            {
                return GetDisplayName(fullName);

            }else
                return fullName;
        }

        // Returns the new display name with start the same as the old name or with the full path
        public string GetDisplayName(string fullName)
        {
            
            FileInfo fi = new FileInfo(fullName);
            // This is an exact, case-sensitive string match, so the same folder written another
            // way still shows the full path.
            if (fi.DirectoryName == m_currentDirectory)
            {
                return GetShortDisplayName(fi.Name, m_maxDisplayLength);
            }
            else
            {
                return GetShortDisplayName(fullName, m_maxDisplayLength);
            }
        }

        public int MaxDisplayNameLength
        {
            get { return m_maxDisplayLength; }
            set 
            { 
                m_maxDisplayLength = value;
                if (m_maxDisplayLength < 10)
                {
                    m_maxDisplayLength = 10;
                }
            }
        }

        public int MaxMRULength
        {
            get { return m_maxNumberOfFiles; }
            // A value below 1 becomes 1, and the tail is cut off in memory at once: 8 entries set
            // to 5 runs RemoveRange(5, 3). Storage is rewritten only on the next save, but a read
            // loads no more than the new cap anyway.
            set 
            { 
                m_maxNumberOfFiles = value;
                if (m_maxNumberOfFiles < 1)
                {
                    m_maxNumberOfFiles = 1;
                }
                if (m_MruList.Count > m_maxNumberOfFiles)
                {
                    m_MruList.RemoveRange(m_maxNumberOfFiles, m_MruList.Count - m_maxNumberOfFiles);
                }
            }
        }

        public string CurrentDir
        {
            get { return m_currentDirectory; }
            set { m_currentDirectory = value; }
        }
        
        // Save to isolated storage
        public override void SaveToIsolatedStorage()
        {
            // Writes MRU0 through MRU(n-1), then removes the keys from n up to the cap, so entries
            // from an earlier, longer list are not read back. With 3 entries and a cap of 10, it
            // writes MRU0 to MRU2 and removes MRU3 to MRU9. The finally block closes storage even
            // if a write throws.
            CagIsolatedStorageMgr inst = CagIsolatedStorageMgr.GetInstance();
            try
            {
                inst.OpenStorage();

                int i = 0;
                for (i = 0; i < m_MruList.Count; i++)
                {
                    inst.SetValue(m_SectionPath, "MRU" + i.ToString(), m_MruList[i] as string);
                }
                for (; i < m_maxNumberOfFiles; i++)
                {
                    inst.RemoveValue(m_SectionPath, "MRU" + i.ToString());
                }

            }
            finally
            {
                inst.CloseStorage();
            }
        }
        

        // Read from isolated storage
        public void ReadFromIsolatedStorage()
        {
            CagIsolatedStorageMgr inst = CagIsolatedStorageMgr.GetInstance();
            try
            {
                inst.OpenStorage();
                // Clearing first makes the read replace the list rather than append to it. The
                // loop stops at the first zero-length value, so entries after a gap are not
                // loaded.
                m_MruList.Clear();
                for (int i = 0; i < m_maxNumberOfFiles; i++)
                {
                    string val = inst.GetValue(m_SectionPath, "MRU"+i.ToString());

                    if (val.Length == 0)
                    {
                        break;
                    }
                    m_MruList.Add(val);
                }     
            }
            finally
            {
                inst.CloseStorage();
            }
        }



        // Removes the file from the MRU list
        virtual public void RemoveFile(string file)
        {
            // Only the first exact match is removed. Returning right after RemoveAt matters:
            // advancing the foreach over a changed ArrayList would throw.
            int i = 0;
            foreach (string curFile in m_MruList)
            {
                if (curFile == file)
                {
                    m_MruList.RemoveAt(i);
                    return;
                }
                i++;
            }
        }
        

        //deletes the non existent files from the MRU list
        public void UpdateMruList()
        {
            try 
            {
                // The loop runs over a copy because removing from m_MruList while enumerating it
                // would throw.
                ArrayList tempList = new ArrayList(m_MruList);
                foreach (string curFile in tempList)
                {
                    // Blank entries are kept; any exception, such as an invalid path, is swallowed
                    // and leaves the list partly pruned. A config entry is "path,saveMode", and
                    // only its path is looked for.
                    if (!CagStringUtils.IsBlank(curFile))
                    {
                        if (!File.Exists(this is CagMRUConfigFileModel ? curFile.Split(',')[0] : curFile))
                        {
                            m_MruList.Remove(curFile);
                        }
                    }
                }
                tempList.Clear();
            }
            catch (Exception) 
            {
            }
        }

        /// <summary>
        /// Returns the live list, so changes made through it skip the cap and are not saved.
        /// </summary>
        public ArrayList MruList
        {
            get { return m_MruList; }
        }

        public string SectionPath
        {
            get
            {
                return m_SectionPath;
            }
            set
            {
                // The list reloads only when the section really changes. The old in-memory list is
                // replaced by the new section's entries without being saved first.
                if (m_SectionPath != value)
                {
                    m_SectionPath = value;
                    this.ReadFromIsolatedStorage();
                }
            }
        }

		public override void DisplayInformation() 
		{
			base.DisplayInformation();
		}
     }
}
