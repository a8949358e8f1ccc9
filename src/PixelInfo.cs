/*
 * Holds one pixel's position, depth and two sets of float RGBA channel values.
 */
using System.Windows.Forms;

namespace VFBPlus2
{
	internal class PixelInfo
	{
		internal int	X,Y;
		internal int	depth;
		internal float	R,G,B,A;
		internal float	tR,tG,tB,tA;

		internal PixelInfo(int x, int y)
		{
			X=x;
			Y=y;
		}
	}

}
