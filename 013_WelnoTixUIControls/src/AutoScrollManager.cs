using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WelnoTix.Base;
namespace WelnoTix.UIControls
{
	/// <summary>
	/// Manages UIElements that can auto-scroll their contents when
	/// the mouse if moved close to one of the edges
	/// </summary>
	public class AutoScrollManager
	{
		/// <summary>
		/// Per-element state. CurrentSpeed is the edge speed set from mouse moves and applied only
		/// while hovered. DisplayScrollspeed is the drift applied otherwise, and its sign flips at
		/// each end.
		/// </summary>
		private class AutoScrollInfo
		{
			public AutoScrollInfo(UIElement el)
			{
				if (el == null)
					throw new ArgumentNullException("Element cannot be null");
				Element = el;
			}
			public UIElement Element { get; private set; }
			public int ElementSpeed { get; set; }
			public int CurrentSpeed { get; set; }
			public int DisplayScrollspeed { get; set; }
			public ScrollViewer Scroller { get; set; }
			public bool IsHorizontal { get; set; }

			int i_PrePauseDisplayScrollSpd = 0;

			/// <summary>
			/// Pause and resume must alternate. A second pause before resume saves 0, and resume
			/// then restores 0. The saved value keeps its sign, so drift resumes in the direction
			/// it had.
			/// </summary>
			public void PauseDisplayScroll()
			{
				i_PrePauseDisplayScrollSpd = DisplayScrollspeed;
				DisplayScrollspeed = 0;
			}
			public void ResumeDisplayScroll()
			{
				DisplayScrollspeed = i_PrePauseDisplayScrollSpd;
			}
		}

		public AutoScrollManager()
		{
			m_RegisteredElements = new Dictionary<UIElement, AutoScrollInfo>();
		}

		/// <summary>
		/// Defaults are velocity 10 and margin 22.
		/// </summary>
		public static int DetermineVerticalAutoscrollSpeed(
			object sender, MouseEventArgs e)
		{
			return DetermineVerticalAutoscrollSpeed(sender, e, 10, 22);
		}
		/// <summary>
		/// Returns the vertical autoscroll speed for current mouse
		/// position within specific list box control.
		/// </summary>
		/// <param name="sender">UIElement sender.</param>
		/// <param name="e">Mouse event arguments.</param>
		/// <returns></returns>
		public static int DetermineVerticalAutoscrollSpeed(
			object sender, MouseEventArgs e, int velocity, int margin)
		{
			// Only ListBox senders are accepted. Any other sender throws, including from the
			// MouseMove handler.
			ListBox lb = sender as ListBox;
			if (lb == null)
				throw new WelnoTixException("sender invalid. Can't determine autoscroll speed for non listbox");
			int delta = 0;
			Point p = e.GetPosition(lb);
			// The rightmost margin pixels and x <= 0 give a speed of 0.
			double width = lb.ActualWidth;
			double height = lb.ActualHeight;

			// don't scroll if the mouse is outside HORIZONTALLY
			// within the listbox
			if (p.X > width - margin || p.X <= 0)
			{
				delta = 0;
			}
			// don't scroll if the mouse is outside vertically
			// within the listbox
			else if (p.Y >= 0 && p.Y <= height)
			{
				// determine the scrolling speed. Within 20 percent of
				// either edge the speed grows linearly up to velocity.
				// The scroll speed is negative if the cursor is in the
				// top part of the list; the list scrolls upward then
				double lengthCorrectionIfBelowZero = height - p.Y;
				double y = p.Y;

				// Correct the direction
				bool bMoveDown = false;
				// Measure from whichever edge is nearer. At the exact middle the top edge wins,
				// but the middle is never within 20%.
				if (lengthCorrectionIfBelowZero < p.Y)
				{
					y = lengthCorrectionIfBelowZero;
					bMoveDown = true;
				}

				// With height 200 and velocity 10, b is 40. At p.Y = 10, (40 - 10) * -10 / 40 =
				// -7.5, which truncates toward zero to -7. At p.Y = 190 it is +7. The full
				// ±velocity is reached only at the edge itself. With height 0, b is 0, the branch
				// is skipped and there is no division by zero.
				double b = height * 0.2;
				if (b > y)
				{
					// speed is integer number between -velocity .. +velocity
					delta = (int)((b - y) * (bMoveDown ? velocity : -velocity) / b);
				}
				else
				{
					delta = 0; // Middle of list
				}
			}
			// don't scroll if the mouse is outside vertically
			// outside from the listbox
			else
			{
				delta = 0;
			}
			return delta;
		}
		/// <summary>
		/// Defaults are velocity 25 and margin 22.
		/// </summary>
		public static int DetermineHorizontalAutoscrollSpeed(
			object sender, MouseEventArgs e)
		{
			return DetermineHorizontalAutoscrollSpeed(sender, e, 25, 22);
		}
		/// <summary>
		/// Returns the horizontal autoscroll speed for current mouse
		/// position within specific list box control.
		/// </summary>
		/// <param name="sender">UIElement sender.</param>
		/// <param name="e">Mouse event arguments.</param>
		/// <returns></returns>
		public static int DetermineHorizontalAutoscrollSpeed(
			object sender, MouseEventArgs e, int velocity, int margin)
		{
			ListBox lb = sender as ListBox;
			if (lb == null)
				throw new WelnoTixException("sender invalid. Can't determine autoscroll speed for non listbox");
			int delta = 0;
			Point p = e.GetPosition(lb);
			// The bottom margin pixels and y <= 0 give 0; otherwise the math matches the vertical
			// case. With width 500 and velocity 25, b is 100. At x = 480 the distance is 20 and
			// the speed is 80 * 25 / 100 = +20.
			double width = lb.ActualWidth;
			double height = lb.ActualHeight;

			// don't scroll if the mouse is outside in the pane title area.
			if (p.Y > height - margin || p.Y <= 0)
			{
				delta = 0;
			}
			// don't scroll if the mouse is outside horizontally
			// within the listbox
			else if (p.X >= 0 && p.X <= width)
			{
				// determine the scrolling speed. Within 20 percent of
				// either edge the speed grows linearly up to velocity.
				// The scroll speed is negative if the cursor is in the
				// left part of the list; the list scrolls left then
				double lengthCorrectionIfBelowZero = width - p.X;
				double x = p.X;

				// Correct the direction
				bool bMoveRight = false;
				if (lengthCorrectionIfBelowZero < p.X)
				{
					x = lengthCorrectionIfBelowZero;
					bMoveRight = true;
				}
				double b = width * 0.2;
				if (b > x)
				{
					// speed is integer number between -velocity .. +velocity
					delta = (int)((b - x) * (bMoveRight ? velocity : -velocity) / b);
				}
				else
				{
					delta = 0; // Middle of list
				}
			}
			// don't scroll if the mouse is outside horizontally
			// outside from the listbox
			else
			{
				delta = 0;
			}
			return delta;
		}

		DispatcherTimer m_DTimer;
		/// <summary>
		/// Nothing scrolls until this runs, because the constructor does not start the timer. Each
		/// 100 ms tick adds a speed to the scroll offset, so speeds are offset units per tick.
		/// </summary>
		public void Init()
		{
			m_DTimer = new DispatcherTimer(DispatcherPriority.Background);
			m_DTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
			m_DTimer.Tick += new EventHandler(m_DTimer_Tick);
			m_DTimer.Start();
		}
		private void m_DTimer_Tick(object sender, EventArgs e)
		{
			DoAutoScroll();
		}

		private Dictionary<UIElement, AutoScrollInfo> m_RegisteredElements;
		private void DoAutoScroll()
		{
			lock (m_RegisteredElements)
			{
				foreach (AutoScrollInfo asi in m_RegisteredElements.Values)
				{
					// Retried every tick until found, since the element may have no ScrollViewer
					// in its visual tree yet when registered.
					if (asi.Scroller == null)
					{
						// find the scroller
						asi.Scroller = UIUtils.FindVisualChild<ScrollViewer>(asi.Element);
					}
					if (asi.Scroller == null)
					{
						continue; // can't scroll without a scrollviewer
					}
					if (!asi.Element.IsVisible)
					{
						continue; // not visible - don't scroll
					}
					// Hovering suspends the drift. Only the edge speed applies then, and only
					// while it is nonzero.
					if (asi.Element.IsMouseOver)
					{
						// manual scroll
						if (asi.CurrentSpeed != 0)
						{
							if (asi.IsHorizontal)
								asi.Scroller.ScrollToHorizontalOffset(asi.Scroller.HorizontalOffset + asi.CurrentSpeed);
							else asi.Scroller.ScrollToVerticalOffset(asi.Scroller.VerticalOffset + asi.CurrentSpeed);
						}

					}
					else if (asi.DisplayScrollspeed != 0)
					{
						// display auto-scroll
						if (asi.IsHorizontal)
						{
							// Overshooting either end clamps to it and reverses the drift, so it
							// ping-pongs. Offset 3 with speed -5 gives -2, which clamps to 0, and
							// the speed becomes +5. With ScrollableWidth 0 the speed flips every
							// tick and the offset stays at 0.
							var newOffset = asi.Scroller.HorizontalOffset + asi.DisplayScrollspeed;
							if (newOffset < 0)
							{
								newOffset = 0;
								asi.DisplayScrollspeed = -asi.DisplayScrollspeed;
							}
							else if (newOffset > asi.Scroller.ScrollableWidth)
							{
								newOffset = asi.Scroller.ScrollableWidth;
								asi.DisplayScrollspeed = -asi.DisplayScrollspeed;
							}
							asi.Scroller.ScrollToHorizontalOffset(newOffset);
						}
						else
						{
							var newOffset = asi.Scroller.VerticalOffset + asi.DisplayScrollspeed;
							if (newOffset < 0)
							{
								newOffset = 0;
								asi.DisplayScrollspeed = -asi.DisplayScrollspeed;
							}
							else if (newOffset > asi.Scroller.ScrollableHeight)
							{
								newOffset = asi.Scroller.ScrollableHeight;
								asi.DisplayScrollspeed = -asi.DisplayScrollspeed;
							}
							asi.Scroller.ScrollToVerticalOffset(newOffset);
						}
					}
				}
			}
		}
		void Element_MouseMove(object sender, MouseEventArgs e)
		{
			AutoScrollInfo asi = null;
			try
			{
				lock (m_RegisteredElements)
				{
					// The indexer throws for unknown or null senders, and the empty catch turns
					// that into the null check below.
					asi = m_RegisteredElements[sender as UIElement];
				}
			}
			catch { }
			if (asi == null)
			{
				return; // not registered
			}
			asi.CurrentSpeed = asi.IsHorizontal ?
				DetermineHorizontalAutoscrollSpeed(sender, e) :
				DetermineVerticalAutoscrollSpeed(sender, e);
		}
		void Element_MouseLeave(object sender, MouseEventArgs e)
		{
			AutoScrollInfo asi = null;
			try
			{
				lock (m_RegisteredElements)
				{
					asi = m_RegisteredElements[sender as UIElement];
				}
			}
			catch { }
			if (asi == null)
			{
				return; // not registered
			}
			// Cleared so a stale edge speed is not applied when the mouse re-enters.
			asi.CurrentSpeed = 0;
		}

		public void RegisterForAutoScroll(UIElement uie, int speed, bool bHorz, int displayScrollSpeed)
		{
			AutoScrollInfo asi = new AutoScrollInfo(uie);
			asi.ElementSpeed = speed;
			asi.IsHorizontal = bHorz;
			asi.DisplayScrollspeed = displayScrollSpeed;
			lock (m_RegisteredElements)
			{
				// Add throws on a duplicate element before the handlers are attached, so a second
				// registration does not attach them twice.
				m_RegisteredElements.Add(uie, asi);
			}
			uie.MouseLeave += Element_MouseLeave;
			uie.MouseMove += Element_MouseMove;
		}
		public void UnregisterForAutoScroll(UIElement uie)
		{
			lock (m_RegisteredElements)
			{
				// Unregistering an unknown element does nothing. Remove returns false, and
				// removing an unattached handler has no effect.
				m_RegisteredElements.Remove(uie);
			}
			uie.MouseLeave -= Element_MouseLeave;
			uie.MouseMove -= Element_MouseMove;
		}

		// Manual scrolling normally handled internally
		public void ManualScroll(UIElement uie, int amount, bool bHorz)
		{
			AutoScrollInfo asi = null;
			try
			{
				lock (m_RegisteredElements)
				{
					asi = m_RegisteredElements[uie];
				}
			}
			catch { }
			if (asi == null)
			{
				return; // not registered
			}
			// The axis comes from bHorz, not from the registered direction. The offset is clamped
			// to 0 through the scrollable extent, and the drift direction is left unchanged.
			if (asi.Scroller == null)
			{
				// find the scroller
				asi.Scroller = UIUtils.FindVisualChild<ScrollViewer>(asi.Element);
			}
			if (asi.Scroller != null)
			{
				if (bHorz)
				{
					var newOffset = asi.Scroller.HorizontalOffset + amount;
					if (newOffset < 0)
					{
						newOffset = 0;
					}
					else if (newOffset > asi.Scroller.ScrollableWidth)
					{
						newOffset = asi.Scroller.ScrollableWidth;
					}
					asi.Scroller.ScrollToHorizontalOffset(newOffset);
				}
				else
				{
					var newOffset = asi.Scroller.VerticalOffset + amount;
					if (newOffset < 0)
					{
						newOffset = 0;
					}
					else if (newOffset > asi.Scroller.ScrollableHeight)
					{
						newOffset = asi.Scroller.ScrollableHeight;
					}
					asi.Scroller.ScrollToVerticalOffset(newOffset);
				}
			}
		}
		/// <summary>
		/// Unregistered elements are ignored.
		/// </summary>
		public void PauseDisplayScroll(UIElement uie)
		{
			AutoScrollInfo asi = null;
			try
			{
				lock (m_RegisteredElements)
				{
					asi = m_RegisteredElements[uie];
				}
			}
			catch { }
			if (asi == null)
			{
				return; // not registered
			}
			asi.PauseDisplayScroll();
		}
		public void ResumeDisplayScroll(UIElement uie)
		{
			AutoScrollInfo asi = null;
			try
			{
				lock (m_RegisteredElements)
				{
					asi = m_RegisteredElements[uie];
				}
			}
			catch { }
			if (asi == null)
			{
				return; // not registered
			}
			asi.ResumeDisplayScroll();
		}
	}
}
