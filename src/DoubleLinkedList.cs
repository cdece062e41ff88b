using System;
using System.Collections;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// One level of LinkItems in order. Links this list does not hold are ignored by RemoveLink and
	/// MoveToHead; a removed link keeps its Next and Previous, so a walk over it can go on.
	/// </summary>
	public class DoubleLinkedList : IEnumerable
	{
		private LinkItem m_head;
		private LinkItem m_tail;
		private Hashtable m_links = new Hashtable();

		public LinkItem HeadLink
		{
			get { return m_head; }
		}

		public LinkItem TailLink
		{
			get { return m_tail; }
		}

		public int Count
		{
			get { return m_links.Count; }
		}

		public LinkItem Append(Object item)
		{
			LinkItem link = new LinkItem(null, m_tail, item);
			if (m_tail != null)
				m_tail.Next = link;
			else
				m_head = link;
			m_tail = link;
			m_links[link] = link;
			return link;
		}

		public LinkItem Prepend(Object item)
		{
			LinkItem link = new LinkItem(m_head, null, item);
			if (m_head != null)
				m_head.Previous = link;
			else
				m_tail = link;
			m_head = link;
			m_links[link] = link;
			return link;
		}

		public void RemoveLink(LinkItem link)
		{
			if (link == null || !m_links.Contains(link))
				return;
			Unlink(link);
			m_links.Remove(link);
		}

		public void MoveToHead(LinkItem link)
		{
			if (link == null || link == m_head || !m_links.Contains(link))
				return;
			Unlink(link);
			link.Previous = null;
			link.Next = m_head;
			m_head.Previous = link;
			m_head = link;
		}

		public void Clear()
		{
			m_head = null;
			m_tail = null;
			m_links.Clear();
		}

		/// <summary>
		/// Yields the links from head to tail.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			for (LinkItem link = m_head; link != null; link = link.Next)
				yield return link;
		}

		// Joins the neighbours of a held link; the link's own pointers stay as they are.
		private void Unlink(LinkItem link)
		{
			if (link.Previous != null)
				link.Previous.Next = link.Next;
			else
				m_head = link.Next;
			if (link.Next != null)
				link.Next.Previous = link.Previous;
			else
				m_tail = link.Previous;
		}
	}
}
