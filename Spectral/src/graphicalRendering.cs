/*
 * Edits effect curves for Spectral and renders them into float arrays, and handles mouse states
 * for the time-domain view. Mouse events given to TimeDomainView go to its current mouseState, and
 * whatever state that call returns becomes the next current state. TimeDomainView converts pixel
 * positions to document sample indices with x = (pixel + offset) / scale, and the marker tests use
 * the inverse of that mapping. ViewCurve keeps control points in data coordinates and supports
 * copy, cut, paste, scale, load and save. For each segment between neighbouring points, it writes
 * one value per integer X into an EffectRawData through the chosen RenderingStrategy.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace Spectral


{
	
	/// <summary>
	/// State for while the pointer is over the left marker of the time-domain selection. Moving off
	/// the marker resets the cursor and returns to TimeMouseNormal, and a left press starts a
	/// resize. The other button events keep this state.
	/// </summary>
	public class TimeMouseOverLeftResizeMark : mouseState
	{
		/// <summary>
		/// Private, so instances only come from GetInstance.
		/// </summary>
		TimeMouseOverLeftResizeMark()
		{
		}
		
		/// <summary>
		/// Hides the base GetInstance and lazily creates the one instance, which is kept in this
		/// class's own static field.
		/// </summary>
		new public static mouseState GetInstance()
		{
			if (singleton == null)
			{
				singleton = new TimeMouseOverLeftResizeMark();
			}
			return singleton;
		}

		public override mouseState MouseMove(Object Context, int x, int y)
		{
			
			if (((Form1)Context).OverTimeDomainLeftMarker(x))
			{
				
				return singleton;
			}
			((Form1)Context).Cursor = Cursors.Default;
			return TimeMouseNormal.GetInstance();
		}


		public override mouseState MouseDown(object Context, int x, int y)
		{
			((Form1)Context).PreResize();
			return TimeMouseLeftResize.GetInstance();
		}

		public override mouseState MouseUp(object Context, int x, int y)
		{
			return singleton;
		}

		public override mouseState RightMouseDown(object Context, int x, int y)
		{
			return singleton;
		}

		public override mouseState RightMouseUp(object Context, int x, int y)
		{
			return singleton;
		}

		// the singleton instance
		protected static mouseState singleton=null;
	}
	/// <summary>
	/// Holds the document and current mouse state, and maps pixel x to document sample positions
	/// using a scale and an offset.
	/// </summary>
	public class TimeDomainView
	{
		public VoiceFXDocument document;
		/// <summary>
		/// Snapshot of the selection taken by PreResize and later passed to Resize.
		/// </summary>
		public int leftX, rightX;
		public mouseState mouse = TimeMouseNormal.GetInstance();

		public TimeDomainView()
		{

		}
		/// <summary>
		/// Projects startX to a pixel as startX*scale - offset and hits when x is within 3 pixels
		/// of it. Example: startX 100, scale 2, offset 50 gives pixel 150, so x from 147 to 153
		/// hits. Returns false while there is no document.
		/// </summary>
		public bool OverTimeDomainLeftMarker(int x, float scale, float offset)
		{
			if (document == null)
				return false;
			int a = (int)(document.startX * scale - offset);
			if (Math.Abs(x - a) < 4)
			{
				return true;
			}
			return false;
		}
		public bool OverTimeDomainRightMarker(int x, float scale, float offset)
		{
			if (document == null)
				return false;
			int a = (int)(document.endX * scale - offset);
			if (Math.Abs(x - a) < 4)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Inverse of the marker mapping: pixel 150, offset 50 and scale 2 give startX 100. endX is
		/// raised to meet startX, so the selection is never inverted.
		/// </summary>
		public void SetLeftSelect(int x, float scale, float offset)
		{
			document.startX = (int)((x + offset) / scale);
			if (document.endX < document.startX)
				document.endX = document.startX;
		}
		/// <summary>
		/// Dragging the end left of the start collapses the selection to zero width at startX.
		/// </summary>
		public void SetRightSelect(int x, float scale, float offset)
		{
			document.endX =(int)((x+offset)/scale);
			if (document.endX < document.startX)
				document.endX = document.startX;
		}
		/// <summary>
		/// Must run before Resize; otherwise Resize passes stale or zero bounds.
		/// </summary>
		public void PreResize()
		{
			this.leftX = this.document.startX;
			this.rightX = this.document.endX;
		}
		public void Resize()
		{
			document.Rescale(leftX, rightX);
		}
		/// <summary>
		/// Each handler replaces mouse with the state the current state returns.
		/// </summary>
		public void MouseMove(object sender, int x, int y)
		{
			mouse=mouse.MouseMove(sender, x, y);
		}
		public void MouseDown(object sender, int x, int y)
		{
			mouse=mouse.MouseDown(sender, x, y);
		}
		public void MouseUp(object sender, int x, int y)
		{
			mouse=mouse.MouseUp(sender, x, y);
		}
		public void RightMouseUp(object sender, int x, int y)
		{
			mouse=mouse.RightMouseUp(sender, x, y);
		}
		public void RightMouseDown(object sender, int x, int y)
		{
			mouse=mouse.RightMouseDown(sender, x, y);
		}

	}
	/// <summary>
	/// The curve's Y values at a segment's right and left ends, the segment's X bounds and the
	/// sample X go in; the value to store for that sample comes out.
	/// </summary>
	public abstract class RenderingStrategy
	{
		public abstract float Render(float scale, float currentY, float lastY, float leftX, float rightX, float currentX, Form1 context);
	}
	/// <summary>
	/// Rendering strategy where Y=0 is the base line, linear in linear space, data given is divided by scale
	/// </summary>
	public class ZeroBaseLinear : RenderingStrategy
	{

		public override float Render(float scale, float currentY, float lastY, float leftX, float rightX, float currentX, Form1 context) {
			// Linear interpolation divided by scale. Example: lastY 0, currentY 100, X span 0 to
			// 10, currentX 5 give 50/scale.
			return ((currentY - lastY) / (rightX - leftX) * (currentX - leftX) + lastY)  / scale;
		}
		
	}
	/// <summary>
	/// Rendering strategy where Y=scale (height) is the base line, logarithmic
	/// for octaving, 
	/// </summary>
	public class MiddleBaseLogarithmic : RenderingStrategy
	{
		public override float Render(float scale, float currentY, float lastY, float leftX, float rightX, float currentX, Form1 context) {
			// Both branches equal 2^((scale - y)/scale) for the interpolated y, so a smaller Y
			// gives a larger factor. With scale 100, y 0 gives 2, y 100 gives 1 and y 200 gives
			// 0.5.
			float Temp = ((currentY - lastY) / (rightX - leftX) * (currentX - leftX) + lastY) - scale;
			Temp = -Temp;
			if (Temp >= 0) {
				Temp = (float)Math.Pow(2, Temp/scale);
			} else {
				Temp = (1 / (float)Math.Pow(2, -Temp/scale));

			}
			
			return Temp;
		}
		
	}

	
	public class ColourMiddleBaseLogarithmic : RenderingStrategy
	{
		public override float Render(float scale, float currentY, float lastY, float leftX, float rightX, float currentX, Form1 context) {
			// Not negated and halved: with scale 100, y 0 gives 2^-0.5 ≈ 0.707 and y 200 gives
			// 2^0.5 ≈ 1.414.
			float Temp = ((currentY - lastY) / (rightX - leftX) * (currentX - leftX) + lastY) - scale;
			// divide by 2 for Colours
			Temp = Temp / 2;
			if (Temp >= 0) {
				Temp = (float)Math.Pow(2, Temp/scale);
			} else {
				Temp = (1 / (float)Math.Pow(2, -Temp/scale));

			}
			return Temp;
		}
		
	}
		/// <summary>
	/// Rendering strategy where Y=scale (height) is the base line, logarithmic
	/// for octaving, quantised to semitones
	/// </summary>
	public class MiddleBaseLogarithmicQuantised : RenderingStrategy
	{
		/// <summary>
		/// Computes the same factor as MiddleBaseLogarithmic, then snaps it to whole semitones
		/// relative to the root note at that sample.
		/// </summary>
		public override float Render(float scale, float currentY, float lastY, float leftX, float rightX, float currentX, Form1 context) {
			
			float Temp = ((currentY - lastY) / (rightX - leftX) * (currentX - leftX) + lastY) - scale;
			Temp = -Temp;
			if (Temp >= 0) {
				Temp = (float)Math.Pow(2, Temp/scale);
			} else {
				Temp = (1 / (float)Math.Pow(2, -Temp/scale));

			}
			// Indexed by the sample X, so the root-note array must cover every index that is
			// rendered. Snapping only happens where the root is above zero.
			float[] oData = context.GetRootNotes();
			if (oData[(int)currentX] > 0) {
				Temp *= oData[(int)currentX];
			
				// Example: root 440 and factor 1.1 give 484 Hz. log2(1.1)*12 ≈ 1.65 rounds to 2,
				// so the note is 440*2^(2/12) ≈ 493.9 and the factor becomes ≈ 1.1225.
				float round = (float)Math.Log(Temp/440, 2) * 12;
				round = (float)Math.Round(round);
				round /= 12f;
				float TempNote = ((float)Math.Pow(2f, round))*440f;
				Temp = TempNote / oData[(int)currentX];
			}
			// Clamps to one octave either way, from 0.5 to 2.
			if (Temp > 2)
				Temp = 2;
			if (Temp < (1f/2f))
				Temp = (1f / 2f);
			return Temp;
		}
		
	}
	public class ViewCurve
	{
		protected ArrayList points = new ArrayList();
		protected ArrayList ranges = new ArrayList();
		/// <summary>
		/// Holds the same CurvePoint objects that CopySection or CutSection found, so later edits
		/// to those points change what is pasted.
		/// </summary>
		protected ArrayList copiedSection = new ArrayList();
		public Bitmap backGround=null;
		public EffectRawData documentData = null;
		public CurvePoint pointEditing = null;
		public Range rangeEditing = null;

		public RenderingStrategy renderingStrategy = new MiddleBaseLogarithmic();

		public ViewCurve()
		{

		}
		/// <summary>
		/// Writes the point count, then X and Y for each point, then the index of pointEditing or
		/// -1. Load must read in this order. IndexOf also yields -1 for a point not in the list.
		/// </summary>
		public void Save(BinaryWriter w)
		{
			w.Write(points.Count);
			foreach (CurvePoint cp in points)
			{
				w.Write(cp.X);
				w.Write(cp.Y);
			}
			if (pointEditing == null)
			{
				w.Write(-1);
				return;
			}
			w.Write(points.IndexOf(pointEditing));
		}
		/// <summary>
		/// Replaces the whole point list. rangeEditing is left as it was.
		/// </summary>
		public void Load(BinaryReader r)
		{
			this.points = new ArrayList();
			for (int i = r.ReadInt32(), j = 0; j < i; j++)
			{
				CurvePoint cp = new CurvePoint(0, 0);
				cp.X = r.ReadInt32();
				cp.Y = r.ReadInt32();
				points.Add(cp);
			}
			int editingIndex = r.ReadInt32();
			if (-1 == editingIndex)
			{
				pointEditing = null;
				return;
			}
			pointEditing=(CurvePoint)this.points[editingIndex];
		}
		/// <summary>
		/// Shifts the clipboard so its smallest X lands at leftX and keeps each Y. Example: copied
		/// X 200 and 250 pasted at 50 become 50 and 100. The clipboard itself is sorted in place.
		/// </summary>
		public void PasteSection(float leftX)
		{
			if (copiedSection != null && copiedSection.Count != 0)
			{
				copiedSection.Sort(new PointComparer());
				int smallestX = ((CurvePoint)copiedSection[0]).X;
				
				foreach( CurvePoint cp in copiedSection)
				{
					CurvePoint newCurvePoint = new CurvePoint(
						(int)(cp.X + leftX - smallestX), cp.Y);
					this.points.Add(newCurvePoint);
				}
				this.points.Sort(new PointComparer());
			}
		}
		/// <summary>
		/// Both bounds are inclusive.
		/// </summary>
		public void CopySection(float leftX, float rightX)
		{
			copiedSection = new ArrayList();
			foreach (CurvePoint cp in points)
			{
				if (cp.X >= leftX && cp.X <= rightX)
				{
					copiedSection.Add(cp);
				}
			}
		}
		/// <summary>
		/// Removes the span and closes the gap. Example: a cut from 100 to 200 moves a point at 300
		/// to 200.
		/// </summary>
		public void CutSection(float leftX, float rightX)
		{
			copiedSection = new ArrayList();
			foreach (CurvePoint cp in points)
			{
				if (cp.X >= leftX && cp.X <= rightX)
				{
					copiedSection.Add(cp);
				}
			}
			ClearSection(leftX, rightX);
			MoveSection(rightX, leftX-rightX);
		}

		/// <summary>
		/// Points inside the source span are stretched to the target width but stay anchored at
		/// fromLeftX; toLeftX only sets the width. Points after the span shift by the change in
		/// width. Example: 100..200 to 0..50 moves 200 to 150 and 300 to 250.
		/// </summary>
		public void ScaleSection(float fromLeftX, float fromRightX,  float toLeftX, float toRightX)
		{
			
			foreach (CurvePoint cp in points)
			{
				if (cp.X <= fromRightX && cp.X >= fromLeftX)
				{
					cp.X = (int)(((cp.X - fromLeftX) / (fromRightX - fromLeftX)) * (toRightX - toLeftX) + fromLeftX);
				} else if (cp.X > fromRightX) {
					cp.X = cp.X + (int)(toRightX - toLeftX) - (int)(fromRightX - fromLeftX);
				}

			}
 
		}
		/// <summary>
		/// The index only advances when nothing is removed, because RemoveAt shifts the later items
		/// down.
		/// </summary>
		public void ClearSection(float leftX, float rightX)
		{
			int index=0;
			while(index < points.Count)
			{
				if (((CurvePoint)points[index]).X <= rightX && ((CurvePoint)points[index]).X >= leftX)
				{
					points.RemoveAt(index);
				} else {
					index++;
				}
			}
			if (rangeEditing != null)
			{
				// This local hides the field, so this loop trims the edited range's own list.
				ArrayList points = rangeEditing.Points;
				index = 0;
				while (index < points.Count)
				{
					if (((CurvePoint)points[index]).X <= rightX && ((CurvePoint)points[index]).X >= leftX)
					{
						points.RemoveAt(index);
					} else {
						index++;
					}
				}
			}
		}
		/// <summary>
		/// leftLimit is inclusive and offset is truncated to an int.
		/// </summary>
		public void MoveSection(float leftLimit, float offset)
		{
			for (int index = 0; index < points.Count; index++)
			{
				if (((CurvePoint)points[index]).X >= leftLimit)
				{
					((CurvePoint)points[index]).X += (int)offset;
				}
			}
		}
		/// <summary>
		/// Does not sort; Display and Render sort before use.
		/// </summary>
		public CurvePoint AddPoint(float x, float y)
		{
			CurvePoint cp = new CurvePoint((int)x, (int)y);
			this.points.Add(cp);
			return cp;
		}
		/// <summary>
		/// Returns null without any change when no point is being edited.
		/// </summary>
		public CurvePoint MovePoint(float x, float y)
		{
			if (pointEditing != null)
			{
				pointEditing.X = (int)x;
				pointEditing.Y = (int)y;
			}
			return pointEditing;
		}
		/// <summary>
		/// Converts the pointer to data coordinates and moves the whole range vertically just far
		/// enough for its nearest edge to reach y. Example: Ys 40..60 with y 30 move down by 10. A
		/// y between min and max changes nothing.
		/// </summary>
		public void DragRange(float x, float y, float xScale, float xOffset, float yScale, float yOffset, Range r)
		{
			x = (x + xOffset) * xScale;
			y = (y + yOffset) * yScale;
			
			float min = float.PositiveInfinity;
			float max = float.NegativeInfinity;
			foreach (CurvePoint cp in r.Points) {
				if (cp.Y < min)
					min = cp.Y;
				if (cp.Y > max)
					max = cp.Y;
			}

			if (y < min)
			{
				foreach (CurvePoint cp in r.Points)
				{
					cp.Y -= (int)(min - y);
				}
			} else if (y > max) {
				foreach (CurvePoint cp in r.Points)
				{
					cp.Y += (int)(y - max);
				}
			}
		}
    /// <summary>
    /// Projects each point with X/xScale - xOffset and keeps the nearest one under 10 pixels away.
    /// On equal distances the first point found wins.
    /// </summary>
    protected void CheckPointArray(int x, int y, out bool found, out CurvePoint nearestpoint, float xScale, float xOffset, float yScale, float yOffset)
		{
			float nearest = 10;
			nearestpoint = null;
			found = false;
			float distance;
			foreach(CurvePoint cp in points)
			{
				float myx = cp.X / xScale - xOffset;
				float myy = cp.Y / yScale - yOffset;

				float sqrx = myx - x;
				float sqry = myy - y;
				distance = (float)Math.Sqrt(sqrx * sqrx + sqry * sqry);
				if (distance < nearest)
				{
					nearest = distance;
					nearestpoint = cp;
					found = true;
				}
			}
		}
		/// <summary>
		/// Reuses a point near the pointer, or adds one at the pointer converted to data
		/// coordinates.
		/// </summary>
		public CurvePoint GetOrAddPoint( int x, int y, float xScale, float xOffset, float yScale, float yOffset)
		{
			
			// With no points at all, none is found and the new point is the curve's first.
			CurvePoint cp;
			bool found;
			CheckPointArray(x, y, out found, out cp, xScale, xOffset, yScale, yOffset);

			if (found)
			{
				return cp;
			} else {
				return AddPoint(xScale * (x + xOffset), yScale * (y + yOffset));	
			}

		}
		/// <summary>
		/// Only the range currently being edited is tested; otherwise this returns null.
		/// </summary>
		public Range GetRange(int x , float xScale, float xOffset)
		{
			
			float myX = (x + xOffset) * xScale;

			if (rangeEditing != null)
			{
				if (rangeEditing.ContainsPoint(myX))
				{
					return rangeEditing;
				} else {
					return null;
				}
			}
			return null;
		}
		/// <summary>
		/// Removes the range's points from the curve and ends range editing.
		/// </summary>
		public void DeleteRangeEditing()
		{
			if (rangeEditing != null)
			{
				foreach (CurvePoint cp in rangeEditing.Points)
				{
					this.points.Remove(cp);
				}
				rangeEditing=null;
			}
		}
		/// <summary>
		/// Returns null when no point falls inside. It does not set rangeEditing.
		/// </summary>
		public Range AddRange(float leftx, float rightx, float xScale, float xOffset)
		{
			leftx = (leftx+xOffset)*xScale;
			rightx = (rightx + xOffset)*xScale;
			Range r = new Range(leftx, rightx);
			foreach(CurvePoint cp in this.points)
			{
				if (r.ContainsPoint(cp.X))
				{
					r.AddPoint(cp);
				}
			}
			r.TrimToPoints();
			if (r.Points.Count > 0) {
				return r;
			}
			return null;
		}		
		/// <summary>
		/// Nothing is drawn with fewer than two points. Sorting here also reorders the list that
		/// Save writes.
		/// </summary>
		public void Display(Graphics g, float xScale, float xOffset, float yScale, float yOffset)
		{
			if (points.Count > 1)
			{
				int x, y;
				for (int i = 0; i < points.Count; i++)
				{
					x = (int)((((CurvePoint)points[i]).X * xScale) + xOffset);
					y = (int)((((CurvePoint)points[i]).Y * yScale) + yOffset);
					g.DrawRectangle(Pens.Red, x-5, y-5,10,10);
				}
				if (rangeEditing != null)
				{
					ArrayList oPoints = rangeEditing.Points;
					for (int i = 0; i < oPoints.Count; i++)
					{
						x = (int)((((CurvePoint)oPoints[i]).X * xScale) + xOffset);
						y = (int)((((CurvePoint)oPoints[i]).Y * yScale) + yOffset);
						g.FillRectangle(Brushes.Green, x-4, y-4,9,9);
					}
				}
				// Sorted so the polyline runs left to right.
				points.Sort(new PointComparer());
				Point[] pointArray = new Point[points.Count];
				int j=0;
				foreach(CurvePoint cp in points)
				{
					pointArray[j].X=(int)(cp.X * xScale+ xOffset);pointArray[j++].Y=(int)(cp.Y*yScale + yOffset);
				}
				g.DrawLines(Pens.MistyRose, pointArray);
			}
		}
		/// <summary>
		/// For each neighbouring pair, fills integer samples from the left X up to, but not
		/// including, the right X. Samples outside documentData, and those before the first point
		/// or after the last, are not written. documentData must be set first.
		/// </summary>
		public void Render(float scale, Form1 context)
		{
			if (points.Count > 1)
			{
				points.Sort(new PointComparer());
				
				for (int x = 1; x < points.Count; x++)
				{
					float lastX = ((CurvePoint)points[x-1]).X;
					for (float i = lastX; i < ((CurvePoint)points[x]).X; i++)
					{		
						if (i >= 0 && i < documentData.Length)
						{
							documentData.SetValue( (int)i, renderingStrategy.Render( scale, 
														((CurvePoint)points[x]).Y, 
														((CurvePoint)points[x-1]).Y, 
														lastX, 
														((CurvePoint)points[x]).X, i, context) );
						}
					}
				}
			}

		}
	}
	/// <summary>
	/// EffectRawData is the backing data, a floating reference to an array of float which has a length
	/// </summary>
	public class EffectRawData
	{
		/// <summary>
		/// Holds the caller's array itself, so writes are seen through every reference to it.
		/// </summary>
		protected float[] rawData;

		public EffectRawData(float[] data)
		{
			rawData = data;
		}

		public int Length { get { return rawData.Length; } }

		/// <summary>
		/// Has no bounds check of its own; ViewCurve.Render checks the index first.
		/// </summary>
		public void SetValue(int x, float val)
		{
			rawData[x] = val;
		}
		public float GetValue(int x)
		{

			return rawData[x];
		}

	}
}
