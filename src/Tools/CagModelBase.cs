using System;
using System.Collections;

namespace Agilent.BRARENIA.SPT.Tools
{
	/// <summary>
	/// Base of every model: a named node of the model tree that observers can watch.
	/// </summary>
	public class CagModelBase : IComparable
	{
		protected string m_strInternalModelName = "";
		private CagModelBase m_ParentModel = null;
		private ArrayList m_ChildrenModels = new ArrayList();
		// Who watches this model, and the models this one watches.
		private ArrayList m_Observers = new ArrayList();
		private ArrayList m_Subjects = new ArrayList();

		#region Lifecycle
		public CagModelBase()
		{
		}

		public CagModelBase(string strInternalModelName)
		{
			m_strInternalModelName = strInternalModelName;
		}

		public CagModelBase(CagModelBase rhs)
		{
			m_strInternalModelName = rhs.m_strInternalModelName;
		}

		// Copies the base part only: the internal name. Children are handled by CloneModelTree.
		public virtual void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			if (lhs != rhs)
				lhs.m_strInternalModelName = rhs.m_strInternalModelName;
		}

		public virtual CagModelBase PolymorphicClone(bool bCopyModelData)
		{
			return null;
		}

		/// <summary>
		/// A fresh clone with this model's data, then the clones of the children. Children that the
		/// clone's constructor already made (same type and name) take this tree's data instead of
		/// being added twice.
		/// </summary>
		public CagModelBase CloneModelTree()
		{
			CagModelBase clone = PolymorphicClone(false);
			AssignModelTree(clone);
			return clone;
		}

		private void AssignModelTree(CagModelBase clone)
		{
			ShallowAssignment(clone, this);
			ArrayList made = new ArrayList(clone.m_ChildrenModels);
			foreach (CagModelBase child in m_ChildrenModels)
			{
				CagModelBase twin = null;
				foreach (CagModelBase candidate in made)
				{
					if (candidate.GetType() == child.GetType() && candidate.m_strInternalModelName == child.m_strInternalModelName)
					{
						twin = candidate;
						break;
					}
				}
				if (twin != null)
				{
					made.Remove(twin);
					child.AssignModelTree(twin);
				}
				else
					clone.Add(child.CloneModelTree());
			}
		}

		protected virtual void Dispose(bool disposing)
		{
		}
		#endregion

		#region Activation stages (run over the whole tree by the application manager)
		public virtual void CreateIndependentModelData()
		{
		}

		public virtual void CreateDependentModelData()
		{
		}

		public virtual void LinkModelObservers()
		{
		}

		protected virtual void MakeHostNofityAttachments()
		{
		}

		public virtual void SaveToIsolatedStorage()
		{
		}

		public virtual void DisplayInformation()
		{
		}
		#endregion

		#region Model tree
		public string ModelName
		{
			get { return m_strInternalModelName; }
		}

		public CagModelBase ParentModel
		{
			get { return m_ParentModel; }
		}

		public ArrayList ChildrenModels
		{
			get { return m_ChildrenModels; }
		}

		public int NumChildrenModels
		{
			get { return m_ChildrenModels.Count; }
		}

		public void Add(CagModelBase child)
		{
			m_ChildrenModels.Add(child);
			child.m_ParentModel = this;
		}

		public void Remove(CagModelBase child)
		{
			m_ChildrenModels.Remove(child);
			child.m_ParentModel = null;
		}

		public void RemoveAll()
		{
			foreach (CagModelBase child in m_ChildrenModels)
				child.m_ParentModel = null;
			m_ChildrenModels.Clear();
		}

		// Takes the child out and stops it and its descendants observing anyone.
		public void RemoveModelTree(CagModelBase child)
		{
			Remove(child);
			child.StopSubtreeObserving();
		}

		private void StopSubtreeObserving()
		{
			StopObservingAnyone();
			foreach (CagModelBase child in m_ChildrenModels)
				child.StopSubtreeObserving();
		}

		public void SortChildrenModels()
		{
			m_ChildrenModels.Sort();
		}

		public virtual int CompareTo(object obj)
		{
			return String.Compare(m_strInternalModelName, ((CagModelBase)obj).m_strInternalModelName);
		}

		// The direct child of exactly that type (or, when bExactType is false, of a derived type too).
		public CagModelBase AccessChild(Type type, bool bExactType)
		{
			foreach (CagModelBase child in m_ChildrenModels)
			{
				if (bExactType ? child.GetType() == type : type.IsInstanceOfType(child))
					return child;
			}
			return null;
		}

		// A path of internal names joined with '/'; ".." is the parent. It starts here when bRelative
		// is true, else at the root. Null when a step is missing.
		public CagModelBase Access(string path, bool bRelative)
		{
			CagModelBase model = this;
			if (!bRelative)
				while (model.m_ParentModel != null)
					model = model.m_ParentModel;
			foreach (string name in path.Split('/'))
			{
				if (name == "" || name == ".")
					continue;
				if (name == "..")
					model = model.m_ParentModel;
				else
				{
					CagModelBase found = null;
					foreach (CagModelBase child in model.m_ChildrenModels)
					{
						if (child.m_strInternalModelName == name)
						{
							found = child;
							break;
						}
					}
					model = found;
				}
				if (model == null)
					return null;
			}
			return model;
		}
		#endregion

		#region Observers
		// This model (an IagObserver) watches subject; a second call for the same subject does nothing.
		public void StartObserving(CagModelBase subject)
		{
			if (subject == null || subject.m_Observers.Contains(this))
				return;
			subject.m_Observers.Add((IagObserver)this);
			m_Subjects.Add(subject);
		}

		public void StopObserving(CagModelBase subject)
		{
			if (subject == null)
				return;
			subject.m_Observers.Remove(this);
			m_Subjects.Remove(subject);
		}

		public virtual void StopObservingAnyone()
		{
			foreach (CagModelBase subject in new ArrayList(m_Subjects))
				StopObserving(subject);
		}

		// Tells this model's observers at once, in order; the copy lets them start or stop observing meanwhile.
		public void UpdateObservers(object sender, object message)
		{
			foreach (IagObserver observer in new ArrayList(m_Observers))
				observer.UpdateMVC(sender, message);
		}

		// The same for this model and every descendant.
		public void BroadcastUpdateObservers(object sender, object message)
		{
			UpdateObservers(sender, message);
			foreach (CagModelBase child in new ArrayList(m_ChildrenModels))
				child.BroadcastUpdateObservers(sender, message);
		}
		#endregion
	}
}
