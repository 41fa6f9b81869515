/*
 * Drives the custom scroll bars with simulated left-button presses, checking that a press maps
 * linearly onto Minimum..Maximum, clamps at the ends, raises Scroll with the new value and paints
 * the knob at that point.
 */
using System.Drawing;
using System.Windows.Forms;
using FunkyStuff;
using Xunit;

namespace Spectral.Tests
{
	public class FunkyTests
	{
		/// <summary>
		/// The subclass exposes the protected OnMouseDown, so a press can be simulated without
		/// showing a window.
		/// </summary>
		class PressH : FunkyHScroll
		{
			public void Press(int x) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, 0, 0)); }
		}

		class PressV : FunkyVScroll
		{
			public void Press(int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, y, 0)); }
		}

		static Bitmap Knob(Control bar)
		{
			Bitmap drawn = new Bitmap(bar.Width, bar.Height);
			bar.DrawToBitmap(drawn, bar.ClientRectangle);
			return drawn;
		}

		[Fact]
		public void HScrollPressSetsClampsAndRaisesScroll()
		{
			PressH bar = new PressH { Width = 160, Height = 16 };
			int raised = -1;
			bar.Scroll += (s, e) => raised = e.NewValue;
			// Halfway across 160 pixels gives 50 in the default 0..100 range, while x = 400 lies
			// past the end and clamps to 100.
			bar.Press(80);
			Assert.Equal(50, bar.Value);
			Assert.Equal(50, raised);
			bar.Press(400);
			Assert.Equal(100, raised);
			bar.Minimum = 100;
			bar.Maximum = 200;
			bar.Press(80);
			Assert.Equal(150, raised);
			// The knob is painted WhiteSmoke where the bar was pressed.
			Assert.Equal(Color.WhiteSmoke.ToArgb(), Knob(bar).GetPixel(80, 8).ToArgb());
		}

		[Fact]
		public void VScrollPressSetsClampsAndRaisesScroll()
		{
			PressV bar = new PressV();
			int raised = -1;
			bar.Scroll += (s, e) => raised = e.NewValue;
			// At the default size, y = 44 maps to 25, and y = 0 maps to Minimum.
			bar.Press(44);
			Assert.Equal(25, bar.Value);
			Assert.Equal(25, raised);
			bar.Press(0);
			Assert.Equal(0, raised);
			bar.Minimum = 100;
			bar.Maximum = 200;
			bar.Press(44);
			Assert.Equal(125, raised);
			Assert.Equal(Color.WhiteSmoke.ToArgb(), Knob(bar).GetPixel(8, 44).ToArgb());
		}
	}
}
