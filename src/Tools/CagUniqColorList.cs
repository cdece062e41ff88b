using System;
using System.Collections;
using System.Drawing;

namespace Agilent.BRARENIA.SPT.Tools
{
	/// <summary>
	/// Hands out light colours, each different from every colour it gave before.
	/// </summary>
	public class CagUniqColorList
	{
		private Hashtable m_Given = new Hashtable();
		private int m_Next = 0;

		public Color GetUniqColor()
		{
			Color color;
			do
			{
				// Hue steps by the golden ratio; saturation and brightness walk slower sequences,
				// so neighbours differ and repeats are skipped.
				m_Next++;
				double hue = (m_Next * 0.618033988749895) % 1.0;
				double sat = 0.25 + 0.45 * ((m_Next * 0.7548776662466927) % 1.0);
				double val = 1.0 - 0.25 * ((m_Next * 0.5698402909980532) % 1.0);
				color = FromHsv(hue, sat, val);
			}
			while (m_Given.ContainsKey(color.ToArgb()));
			m_Given.Add(color.ToArgb(), null);
			return color;
		}

		private static Color FromHsv(double hue, double sat, double val)
		{
			double h = hue * 6;
			int sector = (int)h % 6;
			double f = h - Math.Floor(h);
			int v = (int)Math.Round(val * 255);
			int p = (int)Math.Round(val * (1 - sat) * 255);
			int q = (int)Math.Round(val * (1 - sat * f) * 255);
			int t = (int)Math.Round(val * (1 - sat * (1 - f)) * 255);
			switch (sector)
			{
				case 0: return Color.FromArgb(v, t, p);
				case 1: return Color.FromArgb(q, v, p);
				case 2: return Color.FromArgb(p, v, t);
				case 3: return Color.FromArgb(p, q, v);
				case 4: return Color.FromArgb(t, p, v);
				default: return Color.FromArgb(v, p, q);
			}
		}
	}
}
