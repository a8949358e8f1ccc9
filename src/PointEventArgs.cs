using System;
using System.Drawing;

namespace VFBPlus2
{
	/// <summary>
	/// A point picked in the viewer, in image pixels, with the size of that image.
	/// </summary>
	public class PointEventArgs : EventArgs
	{
		public Point BitmapSpacePoint { get; private set; }
		public Size BitmapSize { get; private set; }

		public PointEventArgs(Point bitmapSpacePoint, Size bitmapSize)
		{
			BitmapSpacePoint = bitmapSpacePoint;
			BitmapSize = bitmapSize;
		}
	}
}
