/*
 * Holds one editable curve as a list of control points in the unit square, keeps the list sorted
 * and hands it to a CubicSpline for sampling. It also owns the brushes and pens used to draw the
 * curve. The list starts with (0,0) and (1,1). Add and Set re-sort and separate equal X values.
 * Remove never leaves fewer than two points. Disposing releases the drawing objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace VFBPlus2.ColorCorrection
{
	internal class Curve : IDisposable
	{
		bool disposed;
		static PointF startPt = new PointF( 0, 0 );
		static PointF endPt = new PointF( 1, 1 );
		
		internal List<PointF> Points;
		internal Color ForeColor, BackColor;
		internal int Index;
		internal SolidBrush ForeBrush, BackBrush;
		internal Pen ForePen, BackPen, InactivePen;
		PointCompare comparer;
		internal CubicSpline Spline;
		internal Curve( int index, Color forecolor, Color backcolor )
		{
			ForeColor = forecolor;
			BackColor = backcolor;
			ForeBrush = new SolidBrush( forecolor );
			BackBrush = new SolidBrush( backcolor );
			ForePen = new Pen( forecolor, 2 );
			BackPen = new Pen( backcolor );
			// Same color as the foreground at alpha 100 of 255.
			InactivePen = new Pen( Color.FromArgb( 100, forecolor ) );

			Points = new List<PointF>( new PointF[] {
				startPt, endPt
			} );
			Index = index;

			Spline = new CubicSpline( this.Points, 5000 );
			comparer = new PointCompare();
		}
		internal PointF[] PaintPoints( int w, int h )
		{
			return Spline.GetNValues( w, w, h );
		}

		internal RectangleF[] GetPointsDisplayBounds( int w, int h, int ptSize )
		{
			RectangleF[] result = new RectangleF[ Points.Count ];
			for( int i = 0; i < Points.Count; i++ )
			{
				// Maps unit coordinates to pixels with Y flipped so that 1 is the top edge, then
				// centers the square on the point. For example, w=h=101, point (0.5,0.25) and
				// ptSize 6 give the rectangle (47,72,6,6).
				result[ i ] = new RectangleF( Points[ i ].X * ( w - 1 ) - ptSize / 2,
					( 1 - Points[ i ].Y ) * ( h - 1 ) - ptSize / 2, ptSize, ptSize );
			}
			return result;
		}

		/// <summary>
		/// Returns the target's index after sorting, then nudges the second of two points sharing
		/// an X right by 0.001 so the spline gets distinct X values in order. At X == 1 the first
		/// is moved left instead, so X stays at most 1.
		/// </summary>
		int SortPoints( PointF targetPoint )
		{
			this.Points.Sort( comparer );
			// The index is taken by value equality before any nudging.
			int result = this.Points.IndexOf( targetPoint );
			for( int i = 0; i < Points.Count - 1; i++ )
			{
				if( Points[ i ].X == Points[ i + 1 ].X )
				{
					if( Points[ i ].X == 1 )
						Points[ i ] = new PointF( Points[ i ].X - 0.001f, Points[ i ].Y );
					else
						Points[ i + 1 ] = new PointF( Points[ i + 1 ].X + 0.001f, Points[ i + 1 ].Y );
				}
			}
			Spline.Points = this.Points;
			return result;
		}

		public int Add( PointF point )
		{
			this.Points.Add( point );
			return SortPoints( point );
		}
		public int Set( int index, PointF point )
		{
			this.Points[ index ] = point;
			// The returned index can differ from the one passed in. With X values 0, 0.3, 0.6 and
			// 1, Set(1, (0.8,y)) returns 2.
			return SortPoints( point );
		}

		public void SetCurvePoints( List<PointF> newPoints )
		{
			// The list is used as given, without sorting, and stays shared with the caller.
			Points = newPoints;
			Spline.Points = newPoints;
		}

		public void Remove( int index )
		{
			// With only two points this does nothing.
			if( this.Points.Count > 2 )
			{
				this.Points.RemoveAt( index );
				Spline.UpdateSplinePoints();
			}
		}
		public void Reset()
		{
			this.Points = new List<PointF>( new PointF[] {
				startPt, endPt
			} );
			this.Spline.Points = Points;
		}

		#region IDisposable functions
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// The finalizer passes false and so only sets the flag. The pens and brushes are released
		/// only through Dispose().
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			if( !disposed )
			{
				if( disposing )
				{
					BackPen.Dispose();
					BackBrush.Dispose();
					ForePen.Dispose();
					ForeBrush.Dispose();
					InactivePen.Dispose();
				}
				disposed = true;
			}
		}

		~Curve()
		{
			Dispose( false );
		}
		#endregion
	}
}
