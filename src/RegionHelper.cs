using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VFBPlus2
{
	class RegionHelper : IDisposable
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int l, t, r, b;

			public RECT(Rectangle rect)
			{
				l = rect.Left;
				t = rect.Top;
				r = rect.Right;
				b = rect.Bottom;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct RECTF
		{
			public float l, t, r, b;

			public RECTF(RectangleF rect)
			{
				l = rect.Left;
				t = rect.Top;
				r = rect.Right;
				b = rect.Bottom;
			}
		}

		[DllImport("VFBPlus2.dlx")]
		private static extern bool VfbPlusGetRegion(ref RECTF r);

		[DllImport("VFBPlus2.dlx")]
		private static extern bool VfbPlusSetRegion(RECTF r);

		[DllImport("VFBPlus2.dlx")]
		private static extern bool IsRegionType();

		[DllImport("VFBPlus2.dlx")]
		private static extern int GetCurRenderType(); //rendContext contents

		[DllImport("VFBPlus2.dlx")]
		private static extern int GetTargetViewport();

		[DllImport("VFBPlus2.dlx")]
		private static extern void InvokeEditRegion();

		[DllImport("VFBPlus2.dlx")]
		private static extern void InitRegionInterface();

		[DllImport("VFBPlus2.dlx")]
		private static extern bool IsRegionEditing();

		VFB vfb;
		// Window timers: the ticks run on the UI thread, where they repaint the viewer.
		Timer regionEnabledTimer;
		Timer regionChangeTimer;

		internal RegionHelper(VFB vfb)
		{
			this.vfb = vfb;

			//hook up messages from VFB (rend_notify)
			vfb.StartRegion += new EventHandler(vfb_StartRegion);
			vfb.CloseRegion += new EventHandler(vfb_CloseRegion);
			vfb.EndRegion += new EventHandler(vfb_EndRegion);

			//create timers
			regionEnabledTimer = new Timer { Interval = 550 };
			regionChangeTimer = new Timer { Interval = 500 };

			//associate timer events.
			regionEnabledTimer.Tick += new EventHandler(regionEnabledTimer_Elapsed);
			regionChangeTimer.Tick += new EventHandler(regionChangeTimer_Elapsed);

			//initialise the unmanaged region interface
			InitRegionInterface();
		}

		//start and stop region change monitoring

		internal void Start()
		{
			// Only one timer runs at a start: region polling if the host is already in region
			// mode, otherwise the slower check for a switch into it.
			if (IsRegionType())
				regionChangeTimer.Start();
			else
				regionEnabledTimer.Start();
		}

		internal void Stop()
		{
			regionChangeTimer.Stop();
			regionEnabledTimer.Stop();
		}

		//handle message from VFB

		void vfb_EndRegion(object sender, EventArgs e)
		{
			// The edited rectangle goes to the host before polling resumes, so the next poll reads
			// back the new region rather than the old one.
			SetRegion(vfb.RegionRectF);
			if (!regionChangeTimer.Enabled)
				regionChangeTimer.Start();
		}

		void vfb_CloseRegion(object sender, EventArgs e)
		{
			// The call toggles, so it is made only while editing is open; calling it otherwise
			// would open the host editor.
			if (IsRegionEditing())
				InvokeEditRegion();
		}

		internal void RenderStarted()
		{
			//if were region editing, region editing was closed
			//when the render started, so flag it to reopen when
			//the render is complete.
			if (IsRegionEditing())
			{
				Logger.Log("Region is editing. Closing for duration of render.");
				// RenderEnded reopens editing only when this flag is set, and clears it there, so
				// a render that started with editing closed leaves the host untouched.
				wasEditingBeforeRender = true;
				// The host call toggles region editing, so here it closes the open editor.
				// RenderEnded calls it again to reopen.
				InvokeEditRegion();
			}
		}

		internal void RenderEnded()
		{
			//reopen region editing - we closed it before the render
			if (wasEditingBeforeRender)
			{
				Logger.Log("Region was editing before render. Reopening region editing.");
				InvokeEditRegion();
				wasEditingBeforeRender = false;
			}
		}

		void vfb_StartRegion(object sender, EventArgs e)
		{
			// Polling pauses while the region is edited in the window, so host values cannot
			// overwrite the rectangle being dragged.
			if (regionChangeTimer.Enabled)
				regionChangeTimer.Stop();
		}

		bool wasEditingBeforeRender;

		void regionChangeTimer_Elapsed(object sender, EventArgs e)
		{
			int viewport = GetTargetViewport();
			//check we have a view
			if (viewport > -1)
			{
				//check for region
				bool isRegion = IsRegionType();
				if (isRegion)
				{
					RectangleF region = GetRegion();
					vfb.RegionRectF = region;
					vfb.ShowRegionRect = true;
				}
				else
				{
					vfb.ShowRegionRect = false;
					//since the scene state isn't set as 'region' till rendering, the only way to detect
					//is to poll region editwindow.
					if (!regionEnabledTimer.Enabled)
						regionEnabledTimer.Start();
				}

				// Edit state is reported only while the host is in region mode, so a leftover host
				// edit window never marks the frame buffer as editing.
				vfb.EditingRegion = isRegion && IsRegionEditing();
			}
			else
				vfb.ShowRegionRect = false;
		}

		void regionEnabledTimer_Elapsed(object sender, EventArgs e)
		{
			//allow using internal region editor if we've transitioned to region mode
			if (!vfb.EditingRegionInVFB && IsRegionEditing())
			{
				regionEnabledTimer.Stop();
				regionChangeTimer.Start();
			}
			else
			{
				regionChangeTimer.Stop();
				// Runs one poll at once instead of waiting for the change timer. Stopping it first
				// keeps only this tick live, and the poll restarts this timer if the host is still
				// not in region mode.
				regionChangeTimer_Elapsed(regionChangeTimer, null);
			}


		}

		internal void RegionModeSet()
		{
			if (regionEnabledTimer.Enabled)
			{				
				regionEnabledTimer.Stop();
				regionChangeTimer.Start();
			}
		}
		
		RectangleF GetRegion()
		{
			RECTF r = new RECTF();
			if (VfbPlusGetRegion(ref r))
				return RectangleF.FromLTRB(r.l, r.t, r.r, r.b);
			// A failed host read yields an empty rectangle, which the poll still shows as the
			// region.
			return RectangleF.Empty;
	  }

		internal void SetRegion(RectangleF region)
		{
			VfbPlusSetRegion(new RECTF(region));
		}

		internal RenderType GetRenderType()
		{
			int renderType = GetCurRenderType();
			Logger.Log(renderType.ToString());

			switch (renderType)
			{
				case 0: return RenderType.View;
				case 1: return RenderType.Region;
				case 7: return RenderType.Bake;
				// Host codes other than 0, 1 and 7 all map to Other.
				default: return RenderType.Other;
			}

		}

		public void Dispose()
		{
			regionEnabledTimer.Dispose();
			regionChangeTimer.Dispose();
		}
	}
}
