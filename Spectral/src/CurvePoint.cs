using System;
using System.Collections;

namespace Spectral
{
	/// <summary>
	/// A control point of a ViewCurve: X in hops, Y in view pixels.
	/// </summary>
	public class CurvePoint
	{
		public int X;
		public int Y;

		public CurvePoint(int x, int y)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>
	/// Orders CurvePoints ascending by X.
	/// </summary>
	public class PointComparer : IComparer
	{
		public int Compare(object a, object b)
		{
			return ((CurvePoint)a).X.CompareTo(((CurvePoint)b).X);
		}
	}

	/// <summary>
	/// A span of a curve, left to right inclusive, with the points selected in it.
	/// </summary>
	public class Range
	{
		protected float left;
		protected float right;
		public ArrayList Points = new ArrayList();

		public Range(float left, float right)
		{
			this.left = left;
			this.right = right;
		}

		public bool ContainsPoint(float x)
		{
			return x >= left && x <= right;
		}

		public void AddPoint(CurvePoint cp)
		{
			Points.Add(cp);
		}

		/// <summary>
		/// Narrows the range to the span of its points; a range with none stays as it is.
		/// </summary>
		public void TrimToPoints()
		{
			if (Points.Count > 0)
			{
				left = float.PositiveInfinity;
				right = float.NegativeInfinity;
				foreach (CurvePoint cp in Points)
				{
					left = Math.Min(left, cp.X);
					right = Math.Max(right, cp.X);
				}
			}
		}
	}
}
