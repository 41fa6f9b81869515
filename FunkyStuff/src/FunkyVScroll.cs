/*
 * Implements a vertical slider control: the same design as the horizontal one, with position taken
 * from the pointer's Y and the control height. A track bitmap is stretched over the control and a
 * knob bitmap is placed down it in proportion to Value between Minimum and Maximum. Mouse down,
 * drag and release each map Y to a new Value through the clamping Value setter, raise Scroll and
 * repaint, with _mouseState marking whether a drag is under way between down and up.
 */
namespace FunkyStuff
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for FunkyVScroll.
	/// </summary>
	public class FunkyVScroll : System.Windows.Forms.Control
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Current position; the Value setter clamps it to the bounds as they stand at assignment,
		/// and later changes to Minimum or Maximum leave it as it is.
		/// </summary>
		protected int _value=0;
		protected int _minimum=0;
		protected int _maximum=100;

		protected Bitmap _background = new Bitmap(160,16);
		/// <summary>
		/// The default track bitmap is 160 wide by 16 tall, so on this vertical control it is
		/// stretched to fit the control's shape.
		/// </summary>
		protected Bitmap _knob = new Bitmap(16,16);
		/// <summary>
		/// 1 between mouse down and mouse up; OnMouseMove changes Value only while it is 1.
		/// </summary>
		private int _mouseState=0;

		public FunkyVScroll()
		{
			InitializeComponent();
			// Solid fills make the default knob and track visible before any bitmaps are set; each
			// Graphics is disposed after its fill.
			System.Drawing.Graphics p = System.Drawing.Graphics.FromImage(_knob);
			System.Drawing.Graphics p2= System.Drawing.Graphics.FromImage(_background);
			
			p.Clear(Color.WhiteSmoke);
			p2.Clear(Color.Gray);
			p.Dispose();
			p2.Dispose();
			// Default shape is 16 wide by 160 tall, so a new control is already laid out
			// vertically.
			this.Width=16;
			this.Height=160;
			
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

		[Category("Appearance"), Description("Specifies the slide track bitmap.")]
		public Bitmap Slide
		{
			get
			{
				return this._background;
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
				this._minimum = value;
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
				// Values above the range become _maximum and return at once; otherwise values
				// below it become _minimum. With range 0 to 100, 150 becomes 100 and -20 becomes
				// 0.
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
		/// Backing delegate for Scroll, called directly by the mouse handlers after each Value
		/// change.
		/// </summary>
		private System.Windows.Forms.ScrollEventHandler OnScroll;

		public event System.Windows.Forms.ScrollEventHandler Scroll {
			add {
				OnScroll += value;
			}
			remove { 
				// Removal is skipped when nothing is attached.
				if (OnScroll != null) {
					OnScroll -= value;
				}
			}
		}

		/// <summary>
		/// Maps Value, from Minimum to Maximum, to the knob's top edge, which runs from 0 to Height
		/// minus knob height. With Value 25, Minimum 0, Maximum 100, Height 160 and a 16-pixel knob,
		/// that is 0.25 * 144 = 36.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			//Draw vScroll
			float p = (float)(this.Value - this.Minimum) / (float)(this.Maximum - this.Minimum);
			
			// Adding half the knob height gives the knob centre; the draw call subtracts it again,
			// leaving the top edge at the scaled value.
			p *= (float)(this.Height - (_knob.Height));

			p += _knob.Height/2;
			
			e.Graphics.DrawImage(_background, 0, 0, this.Width, this.Height);
			// The knob is inset one pixel from each side and keeps its own bitmap height.
			e.Graphics.DrawImage(_knob,1, p-(_knob.Height/2), this.Width - 2, ((float)_knob.Height));
			
		}

		/// <summary>
		/// Draws track and knob in the background pass instead of the default fill.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			this.OnPaint(e);
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			float valueRaw = (float)_maximum - (float)_minimum;			
			float heightK = this.Height - (_knob.Height);

			// Puts the knob centre under the pointer. Y 44 gives (44 - 8) / 144 * 100 = 25. Points
			// above y 8 go below Minimum and Value clamps them.
			Value = _minimum + (int)(((float)e.Y - Knob.Height / 2) / heightK * valueRaw); 
			
			// Starts a drag so that moves keep updating Value until release.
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
		
				float heightK = this.Height - (_knob.Height);
				
				Value = _minimum + (int)(((float)e.Y - Knob.Height / 2) / heightK * valueRaw); 
				
				if( OnScroll != null )
					OnScroll(this, new ScrollEventArgs(ScrollEventType.SmallIncrement, _value));
				
				// Refresh paints immediately instead of queuing like Invalidate, so the knob stays
				// under the pointer during a drag.
				this.Refresh();
			}
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			// Clears the drag before the release point sets the final Value and raises Scroll.
			_mouseState = 0;
			

			float valueRaw = (float)_maximum - (float)_minimum;			
			float heightK = this.Height - (_knob.Height);

			Value = _minimum + (int)(((float)e.Y - Knob.Height / 2) / heightK * valueRaw); 
			
			if( OnScroll != null )
				OnScroll(this, new ScrollEventArgs(ScrollEventType.SmallIncrement, _value));

			this.Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// Both bitmaps are drawn scaled to the current size, so any resize calls for a
			// repaint.
			this.Invalidate();
		}
	}
}
