/*
 * Immutable mouse event data: the constructor fixes the button, click count, position and wheel
 * delta, and the properties only read them back.
 */
using System;

namespace DTXEditor.Source
{
	public class MouseEventArgs : EventArgs
	{
		private readonly MouseButtons m_button;
		private readonly int m_clicks;
		private readonly int m_x;
		private readonly int m_y;
		private readonly int m_delta;

		public MouseButtons Button { get { return m_button; } }
		public int Clicks { get { return m_clicks; } }
		public int X { get { return m_x; } }
		public int Y { get { return m_y; } }
		public int Delta { get { return m_delta; } }

		public MouseEventArgs( MouseButtons button, int clicks, int x, int y, int delta )
		{
			m_button = button;
			m_clicks = clicks;
			m_x = x;
			m_y = y;
			m_delta = delta;
		}
	}
}
