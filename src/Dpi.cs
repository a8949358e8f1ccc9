/*
 * Reads the screen's horizontal DPI once, when the class is first used, and divides it by 96 to
 * get a factor; every Scale overload multiplies by that factor.
 */
using System;
using System.Drawing;

namespace VFBPlus2
{
	/// <summary>
	/// Scales pixel sizes from 96 DPI to the screen's DPI.
	/// </summary>
	internal static class Dpi
	{
		internal static readonly float DpiScalingFactor = GetScalingFactor();

		static float GetScalingFactor()
		{
			using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
				return g.DpiX / 96f;
		}

		/// <summary>
		/// Truncates toward zero: with a factor of 1.25, Scale(7) gives 8, not 9.
		/// </summary>
		internal static int Scale(int value)
		{
			return (int)(value * DpiScalingFactor);
		}

		internal static float Scale(float value)
		{
			return value * DpiScalingFactor;
		}

		internal static Point Scale(Point p)
		{
			return new Point(Scale(p.X), Scale(p.Y));
		}

		internal static Size Scale(Size s)
		{
			return new Size(Scale(s.Width), Scale(s.Height));
		}

		internal static Rectangle Scale(Rectangle r)
		{
			return new Rectangle(Scale(r.X), Scale(r.Y), Scale(r.Width), Scale(r.Height));
		}
	}
}
