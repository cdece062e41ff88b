using System;
using System.Collections;
using System.Xml;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// ArrayList of CagDecodeField.
	/// </summary>
	public class CagDecodeFieldArrayList : System.Collections.ArrayList, IComparable
	{
		public CagDecodeFieldArrayList()
		{
		}

		public CagDecodeFieldArrayList(XmlNode CurrentNode)
		{
			XmlNodeList nodes = CurrentNode.SelectNodes("CagDecodeField");
			foreach(XmlNode node in nodes)
			{
				this.Add(new CagDecodeField(node));
			}
		}

		public void PersistWithXML(XmlTextWriter writer)
		{
			foreach (CagDecodeField field in this)
			{
				field.PersistWithXML(writer);
			}
		}

		/// <summary>
		/// CloneMe	returns a deep copy of this object
		/// </summary>
		/// <returns> a deep copy of this object</returns>
		public CagDecodeFieldArrayList CloneMe()
		{
			CagDecodeFieldArrayList clone = new CagDecodeFieldArrayList();

			for (int i = 0; i < Count; i++)
			{
				// Each field is copied through the copy constructor, so the clone does not share
				// field objects with this list.
				clone.Add(new CagDecodeField((this[i] as CagDecodeField)));
			}

			return clone;
		}

		/// <summary>
		/// ToString	returns a string version of the object
		/// </summary>
		/// <returns> a string version of the object</returns>
		public override string ToString()
		{
			int i = 0;
			string [] strings = new string[Count];

			foreach (CagDecodeField field in this)
			{
				strings[i++] = field.FieldString;
			}
			// The result is the FieldString values joined by commas in list order, and an empty
			// list gives an empty string. Level comparison depends on this text.
			return String.Join(",", strings);
		}
		
		/// <summary>
	     /// CompareTo	returns +1 if this object is greater than the argument, 0 if
		/// they are equal in value, and -1 if this object is less than the
		/// argument. The basic rule is that for every CagDecodeField within the 
		/// CagDecodeFieldArrayList ... the byteOffset is compared to the other
		/// oject until a difference is found and the resulting ordering is
		/// returned.
	    /// </summary>
	    /// <param name="obj"> the other object </param>
	    /// <returns> a comparative integer value</returns>
	    public int CompareTo(object obj)
	    {
		    if (obj is CagDecodeFieldArrayList)
		    {
			    int delta;
			    CagDecodeFieldArrayList decodeFieldArrayList = (CagDecodeFieldArrayList) obj;

			    // Ordering is decided first by length, and fields are compared one by one only
			    // when the counts are equal.
			    if (Count > decodeFieldArrayList.Count)
			    {
				    return 1;
			    }
			    else if (decodeFieldArrayList.Count > Count)
			    {
				    return -1;
			    }

			    for (int index = 0; index < Count; index++)
			    {
				    // Any element that is not a CagDecodeField becomes null through the cast, and
				    // calling CompareTo on it throws.
				    delta = ((this[index] as CagDecodeField).CompareTo(decodeFieldArrayList[index] as CagDecodeField));
				    if (delta != 0)
				    {
					    return delta; // found difference
				    }
			    }
			    return 0;
		    }
		    else
		    {
			    throw new System.ArgumentException("object is not a CagDecodeFieldArrayList");
		    }
	    }
	}
}
