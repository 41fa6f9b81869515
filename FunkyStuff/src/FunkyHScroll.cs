/*
 * Implements a horizontal slider control drawn from two bitmaps: a track stretched over the whole
 * control and a knob placed along it in proportion to Value between Minimum and Maximum. Mouse
 * down, drag and release each turn the pointer's X into a new Value through the Value setter,
 * which clamps it, then raise Scroll with that value and repaint. _mouseState links the handlers:
 * mouse down sets it so that moves count as a drag, and mouse up clears it.
 */
namespace FunkyStuff
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for FunkyHScroll.
	/// </summary>
	public class FunkyHScroll : System.Windows.Forms.Control
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Current position; the Value setter keeps it within _minimum and _maximum as they stand
		/// when it is assigned, and changing those bounds later does not re-clamp it.
		/// </summary>
		protected int _value=0;
		protected int _minimum=0;
		protected int _maximum=100;
		
		/// <summary>
		/// Default images; Knob and Slide can replace them, and painting stretches the track to the
		/// control and the knob to the control height minus two.
		/// </summary>
		protected Bitmap _background = new Bitmap(160,16);
		protected Bitmap _knob = new Bitmap(16,16);

		/// <summary>
		/// 1 from mouse down until mouse up; only while it is 1 does OnMouseMove change Value.
		/// </summary>
		private int _mouseState=0;

		public FunkyHScroll()
		{			
			InitializeComponent();
			// Solid fills give the control a visible knob and track before any bitmaps are
			// assigned; each Graphics is disposed once its fill is done.
			System.Drawing.Graphics p = System.Drawing.Graphics.FromImage(_knob);
			System.Drawing.Graphics p2= System.Drawing.Graphics.FromImage(_background);
			
			p.Clear(Color.WhiteSmoke);
			p2.Clear(Color.Gray);
			p.Dispose();
			p2.Dispose();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		[Category("Appearance"), Description("Specifies the knob bitmap.")]
		public Bitmap Knob
		{
			get
			{
				return _knob;
			}
			set
			{
				_knob = value;
			}
		}

		[Category("Appearance"),  Description("Specifies the slide track bitmap.")]
		public Bitmap Slide
		{
			get
			{
				return _background;
			}
			set
			{
				_background = value;
			}
		}

		[Category("Behavior"), Description("Specifies the lowest value of the scrollbar.")]
		public int Minimum
		{
			get
			{
				return this._minimum;
			}
			set
			{
				_minimum = value;
			}
		}

		[Category("Behavior"), Description("Specifies the highest value of the scrollbar.")]
		public int Maximum
		{
			get
			{
				return this._maximum;
			}
			set
			{
				this._maximum = value;
			}
		}
		
		[Category("Behavior"), Description("Specifies the current value of the scrollbar.")]
		public int Value
		{
			get
			{
				return this._value;
			}
			set
			{
				_value = value;
				// Values above the range stop at _maximum and return early; otherwise values below
				// it rise to _minimum. With range 0 to 100, 130 becomes 100 and -5 becomes 0.
				if(_value > _maximum)
				{
					_value = _maximum;
					return;
				}

				if(_value < _minimum)
					_value = _minimum;
			}
		}

		/// <summary>
		/// Backing delegate for Scroll; the mouse handlers invoke it directly after each Value
		/// change.
		/// </summary>
		private System.Windows.Forms.ScrollEventHandler OnScroll;

		public event System.Windows.Forms.ScrollEventHandler Scroll {
			add {
				OnScroll += value;
			}
			remove { 
				// Removal is skipped when no handler is attached.
				if (OnScroll != null) {
					OnScroll -= value;
				}
			}
		}

		/// <summary>
		/// Maps Value, from Minimum to Maximum, to the knob's left edge, which runs from 0 to Width
		/// minus knob width. With Value 50, Minimum 0, Maximum 100, Width 160 and a 16-pixel knob,
		/// that is 0.5 * 144 = 72.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			
            //Draw hScroll
			float p = (float)(this.Value - this.Minimum) / (float)(this.Maximum - this.Minimum);
			
			// Adding half the knob width gives the knob centre; the draw call subtracts it again,
			// so the knob's left edge is the scaled value.
			p *= (float)(this.Width - (_knob.Width));

			p += _knob.Width/2;
			
			e.Graphics.DrawImage(_background, 0, 0, this.Width, this.Height);
			e.Graphics.DrawImage(_knob, p-(_knob.Width/2), 1, _knob.Width, this.Height-2);
			
		}

		/// <summary>
		/// Draws track and knob during background painting instead of the default fill; the track
		/// covers the whole client area either way.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			this.OnPaint(e);
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			float valueRaw = (float)_maximum - (float)_minimum;			
			float widthK = this.Width - _knob.Width;

			// Puts the knob centre under the pointer. X 80 gives (80 - 8) / 144 * 100 = 50. Points
			// left of x 8 go below Minimum and Value clamps them.
			Value = _minimum + (int)(((float)e.X - Knob.Width / 2) / widthK * valueRaw); 
			
			// Starts a drag so that OnMouseMove keeps following the pointer.
			_mouseState=1;
			
			if( OnScroll != null )
				OnScroll(this, new ScrollEventArgs(ScrollEventType.SmallIncrement, _value));
			
			this.Invalidate();
		}

		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			if(_mouseState == 1)
			{
				float valueRaw = (float)_maximum - (float)_minimum;			
				float widthK = this.Width - _knob.Width;
				
				Value = _minimum + (int)(((float)e.X - Knob.Width / 2) / widthK * valueRaw); 
				if( OnScroll != null )
					OnScroll(this, new ScrollEventArgs(ScrollEventType.SmallIncrement, _value));

				// Refresh repaints at once rather than queuing like Invalidate, so the knob keeps
				// up with the pointer while dragging.
				this.Refresh();
			}
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			// Ends the drag; the release point still sets a final Value and raises Scroll.
			_mouseState = 0;
			
			float valueRaw = (float)_maximum - (float)_minimum;			
			float widthK = this.Width - (_knob.Width);
			
			Value = _minimum + (int)(((float)e.X - Knob.Width / 2) / widthK * valueRaw); 
			
			if( OnScroll != null )
				OnScroll(this, new ScrollEventArgs(ScrollEventType.SmallIncrement, _value));

			this.Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// Track and knob scale with the control size, so a resize needs a full repaint.
			this.Invalidate();
		}
	}
}
