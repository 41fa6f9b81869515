using System;
using System.Windows.Forms;

namespace Spectral
{
	/// <summary>
	/// The state of the waveform view's mouse. Each event is handled with the window (Form1) as
	/// its Context and returns the next state; an event a state does not handle keeps it.
	/// </summary>
	public abstract class mouseState
	{
		public static mouseState GetInstance()
		{
			return TimeMouseNormal.GetInstance();
		}

		public virtual mouseState MouseMove(Object Context, int x, int y)
		{
			return this;
		}

		public virtual mouseState MouseDown(object Context, int x, int y)
		{
			return this;
		}

		public virtual mouseState MouseUp(object Context, int x, int y)
		{
			return this;
		}

		public virtual mouseState RightMouseDown(object Context, int x, int y)
		{
			return this;
		}

		public virtual mouseState RightMouseUp(object Context, int x, int y)
		{
			return this;
		}
	}

	/// <summary>
	/// A press sets the selection's left end and the release its right end, which follows the
	/// pointer while the button is held; the pointer over a marker goes to that marker's state;
	/// a right click inspects the hop under it.
	/// </summary>
	public class TimeMouseNormal : mouseState
	{
		protected bool selecting = false;

		TimeMouseNormal()
		{
		}

		new public static mouseState GetInstance()
		{
			if (singleton == null)
			{
				singleton = new TimeMouseNormal();
			}
			return singleton;
		}

		public override mouseState MouseMove(Object Context, int x, int y)
		{
			Form1 form = (Form1)Context;
			if (selecting)
			{
				form.SetRightSelect(x);
				return singleton;
			}
			if (form.OverTimeDomainLeftMarker(x))
			{
				form.Cursor = Cursors.SizeWE;
				return TimeMouseOverLeftResizeMark.GetInstance();
			}
			if (form.OverTimeDomainRightMarker(x))
			{
				form.Cursor = Cursors.SizeWE;
				return TimeMouseOverRightResizeMark.GetInstance();
			}
			return singleton;
		}

		public override mouseState MouseDown(object Context, int x, int y)
		{
			selecting = true;
			((Form1)Context).SetLeftSelect(x);
			return singleton;
		}

		public override mouseState MouseUp(object Context, int x, int y)
		{
			selecting = false;
			((Form1)Context).SetRightSelect(x);
			return singleton;
		}

		public override mouseState RightMouseDown(object Context, int x, int y)
		{
			((Form1)Context).Inspect(x);
			return singleton;
		}

		// the singleton instance
		protected static mouseState singleton = null;
	}

	public class TimeMouseOverRightResizeMark : mouseState
	{
		TimeMouseOverRightResizeMark()
		{
		}

		new public static mouseState GetInstance()
		{
			if (singleton == null)
			{
				singleton = new TimeMouseOverRightResizeMark();
			}
			return singleton;
		}

		public override mouseState MouseMove(Object Context, int x, int y)
		{
			if (((Form1)Context).OverTimeDomainRightMarker(x))
			{
				return singleton;
			}
			((Form1)Context).Cursor = Cursors.Default;
			return TimeMouseNormal.GetInstance();
		}

		public override mouseState MouseDown(object Context, int x, int y)
		{
			((Form1)Context).PreResize();
			return TimeMouseRightResize.GetInstance();
		}

		// the singleton instance
		protected static mouseState singleton = null;
	}

	/// <summary>
	/// Dragging the left marker moves the selection's left end; the release rescales the span
	/// that PreResize recorded to the new selection.
	/// </summary>
	public class TimeMouseLeftResize : mouseState
	{
		TimeMouseLeftResize()
		{
		}

		new public static mouseState GetInstance()
		{
			if (singleton == null)
			{
				singleton = new TimeMouseLeftResize();
			}
			return singleton;
		}

		public override mouseState MouseMove(Object Context, int x, int y)
		{
			((Form1)Context).SetLeftSelect(x);
			return singleton;
		}

		public override mouseState MouseUp(object Context, int x, int y)
		{
			Form1 form = (Form1)Context;
			form.SetLeftSelect(x);
			form.ResizeSelection();
			form.Cursor = Cursors.Default;
			return TimeMouseNormal.GetInstance();
		}

		// the singleton instance
		protected static mouseState singleton = null;
	}

	public class TimeMouseRightResize : mouseState
	{
		TimeMouseRightResize()
		{
		}

		new public static mouseState GetInstance()
		{
			if (singleton == null)
			{
				singleton = new TimeMouseRightResize();
			}
			return singleton;
		}

		public override mouseState MouseMove(Object Context, int x, int y)
		{
			((Form1)Context).SetRightSelect(x);
			return singleton;
		}

		public override mouseState MouseUp(object Context, int x, int y)
		{
			Form1 form = (Form1)Context;
			form.SetRightSelect(x);
			form.ResizeSelection();
			form.Cursor = Cursors.Default;
			return TimeMouseNormal.GetInstance();
		}

		// the singleton instance
		protected static mouseState singleton = null;
	}
}
