using System;
using System.Collections;

namespace Agilent.BRARENIA.SPT.Tools
{
	/// <summary>
	/// The names in use; CreateUniqName makes the next free one of the form BaseName + number.
	/// </summary>
	public class CagUniqStrList
	{
		private string m_BaseName = "";
		private ArrayList m_Names = new ArrayList();

		public string BaseName
		{
			set { m_BaseName = value; }
		}

		// BaseName plus the smallest free number from 1 up; the name is taken at once.
		public string CreateUniqName()
		{
			int i = 1;
			while (m_Names.Contains(m_BaseName + i))
				i++;
			Insert(m_BaseName + i);
			return m_BaseName + i;
		}

		public void Insert(string name)
		{
			if (!m_Names.Contains(name))
				m_Names.Add(name);
		}

		public void Remove(string name)
		{
			m_Names.Remove(name);
		}
	}
}
