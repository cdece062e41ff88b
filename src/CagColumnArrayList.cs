using System;
using System.Collections;
using System.Xml;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// Ordered display columns of one viewer, saved and loaded as a ColumnArrayList element.
	/// </summary>
	public class CagColumnArrayList: ArrayList
	{
		public CagColumnArrayList()
		{
		}

		/// Constructor from XML file
		public CagColumnArrayList(String ProtocolName, XmlNode CagViewerModelNode)
		{
			// first check to see if we can find the ColumnArrayList node
			XmlNode columnArrayListNode = CagViewerModelNode.SelectSingleNode("ColumnArrayList");
			// Older settings put CagColumn nodes directly under the viewer node, so that node is
			// searched when no wrapper is present.
			if(columnArrayListNode == null)
				columnArrayListNode = CagViewerModelNode;

			XmlNodeList columnList = columnArrayListNode.SelectNodes("CagColumn");
			foreach (XmlNode n in columnList)
			{
				this.Add(new CagColumn(ProtocolName, n));
			}
		}

		/// Constructor from XML file with remapping
		public CagColumnArrayList(String ProtocolName, XmlNode CagViewerModelNode, CagPortRemappingCollectionModel prcm, CagPortCollectionModel pcm)
		{
			// first check to see if we can find the ColumnArrayList node
			XmlNode columnArrayListNode = CagViewerModelNode.SelectSingleNode("ColumnArrayList");
			if(columnArrayListNode == null)
				columnArrayListNode = CagViewerModelNode;

			XmlNodeList columnList = columnArrayListNode.SelectNodes("CagColumn");
			CagColumn tempColumn;
			
			foreach (XmlNode n in columnList)
			{
				tempColumn = new CagColumn(ProtocolName, n, prcm);

				// Columns whose remapped selection ended up empty are left out.
				if(tempColumn.ConstructionOk == true)
				{
					this.Add(tempColumn);
				}
			}

			// if the number of ports in the collection models is greater then the number of ports is prcmodel
			// some columns that were .cag columns may be distributed columns now, this section will setup the 
			// distributions.
			if(pcm.NumPortModelsByProtocol(ProtocolName) > prcm.NumPortModelsByProtocol(ProtocolName))
			{
				Hashtable firstDistributions = new Hashtable();

				// find the columns that were orignally distributed
				for(int index = 0;index < Count;index++)
				{
					CagColumn cagColumn = (this[index] as CagColumn);

					if(cagColumn.FirstDistributedColumn == true)
					{
						int numColumnsInDistribution = cagColumn.NumColumnsInDistribution;
						bool match = true;

						// check to see that the field lists for the remaining ports match
						if((index + numColumnsInDistribution) <= Count)
						{
							firstDistributions[cagColumn.DistributionID] = index;

							int nextDistributionIndex = 1;
							int tempIndex = index + 1;
							for(;tempIndex < (index + numColumnsInDistribution);tempIndex++)
							{
				
								CagColumn tempCagColumn = this[tempIndex] as CagColumn;

								if((tempCagColumn.DistributionID == cagColumn.DistributionID) &&
									(tempCagColumn.DistributionIndex == nextDistributionIndex) &&
									( cagColumn.FieldMap.CompareTo( tempCagColumn.FieldMap ) == 0 ))
								{
									firstDistributions[cagColumn.DistributionID] = tempIndex;
									nextDistributionIndex++;
								}
								else
								{
									firstDistributions.Remove(cagColumn.DistributionID);
									break;
								}
							}

							// Skips past the columns just checked; the loop increment then moves
							// to the next one.
							index = tempIndex - 1;
						}
					}
				}

				// Make sure we found some distributions
				if(firstDistributions.Count > 0)
				{
					int[] arrayIndexes = new int[firstDistributions.Count];
					System.Collections.ICollection valueColl = firstDistributions.Values;
					valueColl.CopyTo(arrayIndexes, 0);

					// sort the array to make sure we start at the end so we can do inserts
					System.Array.Sort(arrayIndexes);
					System.Array.Reverse(arrayIndexes);

					foreach (int index in arrayIndexes)
					{
						CagColumn tempCagColumn = this[index] as CagColumn;

						int startIndex = tempCagColumn.NumPortsInDistribution;
						ArrayList portModelList = pcm.GetPortModelsByProtocol(ProtocolName);

						int numPorts = portModelList.Count;
						int distributionExpansion = numPorts - startIndex;

						if(tempCagColumn.DistributionType == CagColumn.DistributionTypes.DistributionByChannel)
						{
							// Two copies per new port, channel A then channel B, go right after
							// the last column; with 2 saved ports and 4 now, four columns are
							// added.
							for(int i = 0; i < distributionExpansion; i++)
							{
								int sourceHandle = ((CagPortModel)portModelList[startIndex + i]).SourceHandle;
								CagColumn newCagColumn = new CagColumn(tempCagColumn);
								newCagColumn.SetDistributedChannelSelection(ProtocolName, sourceHandle, true, false);
								newCagColumn.DistributionIndex = tempCagColumn.DistributionIndex + 2 * i + 1;
								this.Insert(index + 2 * i + 1, newCagColumn);

								newCagColumn = new CagColumn(tempCagColumn);
								newCagColumn.SetDistributedChannelSelection(ProtocolName, sourceHandle, false, true);
								newCagColumn.DistributionIndex = tempCagColumn.DistributionIndex + 2 * i + 2;
								this.Insert(index + 2 * i + 2, newCagColumn);
							}
						}
						else if (tempCagColumn.DistributionType == CagColumn.DistributionTypes.DistributionByPort)
						{
							for (int i = 0; i < (numPorts - startIndex); i++)
							{
								int sourceHandle = ((CagPortModel) portModelList[startIndex + i]).SourceHandle;
								CagColumn newCagColumn = new CagColumn(tempCagColumn);
								newCagColumn.SetDistributedChannelSelection(ProtocolName, sourceHandle, true, true);
								newCagColumn.DistributionIndex = tempCagColumn.DistributionIndex + i + 1;
								this.Insert(index + i + 1, newCagColumn);
							}
						}

						// Every column of the widened distribution now spans the present ports.
						foreach (CagColumn cagColumn in this)
						{
							if (cagColumn.DistributionID == tempCagColumn.DistributionID)
								cagColumn.NumPortsInDistribution = numPorts;
						}
					}
				}
			}
		}


		#region Public Methods
		public void PersistWithXML(XmlTextWriter writer)
		{
			writer.WriteStartElement("ColumnArrayList");

			foreach (CagColumn cagColumn in this)
			{
				cagColumn.PersistWithXML(writer);
			}

			writer.WriteEndElement();  // ColumnArrayList
		}

		public CagColumnArrayList CloneMe()
		{
			CagColumnArrayList clist = new CagColumnArrayList();

			for( int i = 0; i < this.Count; i++ )
			{
				clist.Add( new CagColumn( this[i] as CagColumn ) );
			}

			return clist;

		}
		#endregion
	}
}
