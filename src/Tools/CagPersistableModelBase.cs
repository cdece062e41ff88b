using System;
using System.Xml;

namespace Agilent.BRARENIA.SPT.Tools
{
	/// <summary>
	/// A model that writes itself into the session's application parameters XML, nested by internal name.
	/// </summary>
	public class CagPersistableModelBase : CagModelBase
	{
		public CagPersistableModelBase()
		{
		}

		public CagPersistableModelBase(string strInternalModelName) : base(strInternalModelName)
		{
		}

		public CagPersistableModelBase(CagPersistableModelBase rhs) : base(rhs)
		{
		}

		// Writes this model's own values; the element around them is written by BroadcastPersistWithXML.
		public virtual void PersistWithXML(XmlTextWriter writer)
		{
		}

		// Reads this model's values back from the whole application parameters string.
		public virtual void ReadFromXML(string applicationParameters)
		{
		}

		// <InternalName> own values, persistable children </InternalName>
		public void BroadcastPersistWithXML(XmlTextWriter writer)
		{
			writer.WriteStartElement(m_strInternalModelName);
			PersistWithXML(writer);
			foreach (CagModelBase child in ChildrenModels)
			{
				CagPersistableModelBase persistable = child as CagPersistableModelBase;
				if (persistable != null)
					persistable.BroadcastPersistWithXML(writer);
			}
			writer.WriteEndElement();
		}

		// "ApplicationParameters/" + the internal names from the root down to this model.
		public string ApplicationParametersPath
		{
			get
			{
				string path = m_strInternalModelName;
				for (CagModelBase model = ParentModel; model != null; model = model.ParentModel)
					path = model.ModelName + "/" + path;
				return "ApplicationParameters/" + path;
			}
		}
	}

	/// <summary>
	/// Marks a model property as one of its persisted values.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class XmlSerializableAttribute : Attribute
	{
	}
}
