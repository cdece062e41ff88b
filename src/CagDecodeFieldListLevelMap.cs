using System;
using System.Collections;
using System.Xml;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// Unique level map of CagDecodeFieldArrayList. For use cases where per level fields are required.
	/// </summary>
	public class CagDecodeFieldListLevelMap : IComparable
	{
		private const string kNodeName_DecodeFieldListMap = "DecodeFieldListMap";
		private const string kNodeName_DecodeFieldList = "DecodeFieldList";
		private const string kAttrName_Level = "Level";

		/// <summary>
		/// Keys are levels stored as boxed ints. Level 0 is the default list and higher levels
		/// override it.
		/// </summary>
		protected Hashtable decodeFieldArrayListMap;
		/// <summary>
		/// This holds the highest level ever set. Because it never decreases, Levels and
		/// comparisons scan from 0 up to it.
		/// </summary>
		protected int maxLevels = -1;

		public ArrayList Levels
		{
			get
			{
				var levels = new ArrayList ();
				for (int i = 0; i <= maxLevels; i++) 
				{
					if (this.GetList (i) != null)
						levels.Add (i);
				}
				return levels;
			}
		}

		public bool FieldsDiffAcrossLevels
		{
			get
			{
				bool fieldsDiffAcrossLevels = false;
				ArrayList levels = this.Levels;
				ArrayList fieldsPerLevel = new ArrayList ();

				foreach (int level in levels) 
				{
					// Empty lists are skipped, so a level with no fields does not count as
					// differing.
					if(this.GetList(level).Count > 0)
						fieldsPerLevel.Add(this.GetList(level).ToString());
				}
				for(int i = 0; i < fieldsPerLevel.Count - 1; i++)
				{
					// Only neighbouring levels are compared. For example, with lists "A", "A" and
					// "B", the result is true once the second and third are checked.
					if( fieldsPerLevel[i] != null && !((string)fieldsPerLevel[i] == "") && (string)fieldsPerLevel[i] != (string)fieldsPerLevel[i+1] )
					{
						fieldsDiffAcrossLevels = true;
						break;
					}
				}
				return fieldsDiffAcrossLevels;
			}
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public CagDecodeFieldListLevelMap()
		{
			decodeFieldArrayListMap = new Hashtable(1);
		}

		public void CreateList(int level)
		{
			decodeFieldArrayListMap[level] =  new CagDecodeFieldArrayList();
			if (level > maxLevels)
			{
				maxLevels = level;
			}
		}

		public CagDecodeFieldArrayList GetList(int level)
		{
			if (decodeFieldArrayListMap.ContainsKey(level)) 
			{
				return (CagDecodeFieldArrayList)(decodeFieldArrayListMap[level]);
			} 
			else 
			{
				return null;
			}
		}

		public CagDecodeFieldArrayList GetList(int level, bool createIfNotFound)
		{
			// A missing list is created only when the flag is set; else null comes back.
			if (createIfNotFound && GetList(level) == null) 
			{
				CreateList(level);
			}
			return GetList(level);
		}

		public void SetList(int level, CagDecodeFieldArrayList list)
		{
			decodeFieldArrayListMap[level] = list;
			if (level > maxLevels)
			{
				maxLevels = level;
			}
		}

		/// <summary>
		/// CloneMe	returns a deep copy of this object
		/// </summary>
		/// <returns> a deep copy of this object</returns>
		public CagDecodeFieldListLevelMap CloneMe ()
		{
			CagDecodeFieldListLevelMap clone =  new CagDecodeFieldListLevelMap ();		
			foreach (int key in decodeFieldArrayListMap.Keys) 
			{
				clone.SetList (key, ((CagDecodeFieldArrayList) decodeFieldArrayListMap[key]).CloneMe ( ));
			}
			return clone;
		}	

		/// <summary>
		/// Serialize the object with the <tt>XmlTextWriter</tt>.
		/// </summary>
		/// <param name="writer">Intialized xml writer used to hold serialized data.</param>
		public void ToXml(XmlTextWriter writer)
		{
			// The level 0 list is written as bare fields beside the map element, which matches
			// FromXml reading the defaults straight from the parent node.
			CagDecodeFieldArrayList defaultList = GetList (0);
			if (defaultList != null)
			{
				defaultList.PersistWithXML(writer);
			}
			writer.WriteStartElement(kNodeName_DecodeFieldListMap);
			for (int level = 1; level <= maxLevels; level++)
			{
				CagDecodeFieldArrayList list = GetList(level);
				if (list != null)
				{
					writer.WriteStartElement(kNodeName_DecodeFieldList);
					writer.WriteAttributeString(kAttrName_Level, level.ToString()); 
					list.PersistWithXML(writer);
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Deserialize the object from the <tt>XmlNode</tt>.
		/// </summary>
		/// <param name="node">Parent node to the decode fields list.</param>
		public bool FromXml(XmlNode node)
		{
			CagDecodeFieldArrayList defaultList = new CagDecodeFieldArrayList(node);
			// Level 0 is replaced on every load, while other levels already present are kept
			// unless the XML overrides them.
			SetList (0, defaultList); // load from xml first in case the default changed

			// load map from xml next in case those lists didn't change
			XmlNode mapNode = node.SelectSingleNode (kNodeName_DecodeFieldListMap);
			if (mapNode != null)
			{
				foreach(XmlNode listNode in mapNode.ChildNodes) 
				{
					int level = -1;
					CagDecodeFieldArrayList list = new CagDecodeFieldArrayList(listNode);
					if (listNode.Attributes[kAttrName_Level] != null)
					{
						// A child element with no Level attribute is stored under level -1, and
						// Levels and ToXml never reach that key.
						level = int.Parse (listNode.Attributes[kAttrName_Level].Value);
					}
					SetList (level, list);
				}
			}
			return false;
		}
		
		public int CompareTo (Object obj)
		{
			int diff = 0;
			CagDecodeFieldListLevelMap theOtherMap = (CagDecodeFieldListLevelMap)obj;
			
			// Maps with a larger highest level always sort as greater, even when the lists they
			// share are equal.
			if (this.maxLevels > theOtherMap.maxLevels)
			{
				return 1;
			}
			else if (this.maxLevels < theOtherMap.maxLevels)
			{
				return -1;
			}
			else
			{
				for (int i = 0; i <= this.maxLevels; i++)
				{
					CagDecodeFieldArrayList thisList = this.GetList(i);
					CagDecodeFieldArrayList theOtherList = theOtherMap.GetList(i);
					if (thisList != null && theOtherList == null)
					{
						return 1;
					}
					else if (thisList == null && theOtherList != null)
					{
						return -1;
					}
					else if (thisList != null && theOtherList != null)
					{
						diff = thisList.CompareTo (theOtherList);
						if (diff != 0)
						{
							break;
						}
					}
				}
				return diff;
			}
		}
	}
}
