using System;
using System.Text;

using System.Runtime.InteropServices;

namespace VFBPlus2
{
    /// <summary>
    /// Texture-bake entry. The bake bitmap and elements may not exist yet when Initialize runs, so
    /// the entry is added to history only once both are found, polling every 500 ms until then.
    /// </summary>
    public class BakeImageEntry : ImageEntry
    {
        private int numBakeElements;
        private bool gotBakeBitmap;
        private bool gotBakeElements;
        System.Windows.Forms.Timer bakeTimer;

        [DllImport("VFBPlus2.dlx")]
        protected static extern bool InitBakeBuffer(int id, string fName, ref int w, ref int h, ref float PAR);
        [DllImport("VFBPlus2.dlx")]
        protected static extern int GetNumActiveBakeElements();
        [DllImport("VFBPlus2.dlx")]
        protected static extern bool AreBakeElementsAvailable();
        [DllImport("VFBPlus2.dlx")]
        protected static extern int GetBakeElement(int index, int newID, string filename, StringBuilder name, bool asCopy, ref int width, ref int height);


        protected internal override bool Initialize()
        {
            base.Initialize();
            Title = View = "Render to Texture";
            isRendering = true;
            elements[0].missing = true; // just to prevent AA from popping up
            renderStartTime = renderStartTimeDT.ToString(renderStartFormat);
            pixelAspect = 1.0f;

            // Read once here; later polling retries use this count rather than asking again.
            numBakeElements = GetNumActiveBakeElements();

            // Single & so both lookups run even when the bitmap fails, letting the elements be
            // picked up on the same pass.
            if (TryGetBakeBitmap() & TryGetBakeElements())
            {
                Root.History.AddImage(this);
                Root.AutoSaver.RenderStarted(this);
            }
            else
            {
                // keep trying bitmap and elements
                // when both are found, create history list item.
                // otherwise keep ticking
                Logger.Log("Starting bake timer");
                // A forms timer ticks on the UI thread, where AddImage must run.
                bakeTimer = new System.Windows.Forms.Timer { Interval = 500 }; // 500 ms
                bakeTimer.Tick += bakeTimer_Elapsed;
                bakeTimer.Start();
            }
            originalGamma = GetCurrentGamma();
            titleString = view;

            return true;
        }

        protected internal override bool Close()
        {
            isRendering = false;

            // if we were still trying to find bitmaps from rendering, stop the timer now
            if (bakeTimer != null && bakeTimer.Enabled)
            {
                bakeTimer.Stop();
                // One last attempt before closing, since the timer will no longer retry; the entry
                // is added when it succeeds.
                if (TryGetBakeBitmap() & TryGetBakeElements())
                    Root.History.AddImage(this);

                bakeTimer.Tick -= bakeTimer_Elapsed;
                bakeTimer.Dispose();
                bakeTimer = null;
            }

            // Render time runs from entry creation to Close, including any time spent waiting for
            // the bake buffers.
            renderTime = DateTime.Now.Subtract(renderStartTimeDT);
            renderEndTime = DateTime.Now.ToString(ImageEntry.renderStartFormat);
            renderTimeString = null;

            // get ending frame number
            Frame = GetCurrentFrame().ToString();

            // close live buffers
            foreach (RenderElement e in elements)
            {
                Logger.Log("Closing element: " + e.name);
                ImageEntry.CloseLiveBuffer(e.id);
            }

            // if we currently have a live bitmap that is showing update it
            if (this == Root.VFB.ImageA)
            {
                Root.VFB.BitmapAChanged();
            }

            // dump any thumbnail we have
            if (thumbnail != null)
            {
                thumbnail.Dispose();
                thumbnail = null;
            }

            Root.FilmStrip.UpdateImages();

            Root.VFB.StampingInfo.RequestResolve();


            return true;
        }

        private void bakeTimer_Elapsed(object sender, EventArgs e)
        {
            Logger.Log("Bake timer elapsed");
            // Stopped at the start of each tick so a slow native lookup cannot overlap the next
            // tick; restarted only when a lookup fails.
            bakeTimer.Stop();
            // Close has already cleared isRendering; drop the timer without adding the entry.
            if (!isRendering) 
            {
                bakeTimer.Tick -= bakeTimer_Elapsed;
                bakeTimer.Dispose();
                bakeTimer = null;
                return;
            }

            if (TryGetBakeBitmap() && TryGetBakeElements())
            {
                bakeTimer.Tick -= bakeTimer_Elapsed;
                bakeTimer.Dispose();
                bakeTimer = null;

                Root.History.AddImage(this);

                Root.AutoSaver.RenderStarted(this);
            }
            else
            {
                bakeTimer.Start();
            }
        }

        /// <summary>
        /// Once the bitmap is found, later calls return true without touching the native buffer
        /// again.
        /// </summary>
        private bool TryGetBakeBitmap()
        {
            if (this.gotBakeBitmap)
            {
                return true;
            }

            gotBakeBitmap = InitBakeBuffer(elements[0].id, elements[0].filename, ref width, ref height, ref pixelAspect);
            if (gotBakeBitmap)
                elements[0].missing = false; // only for AA's sake, to allow the empty main bitmap to appear

            return gotBakeBitmap;
        }

        
        private bool TryGetBakeElements()
        {
            if (this.gotBakeElements)
                return true;

            if (!AreBakeElementsAvailable())
            {
                return false;
            }

            bool success = true;
            int found = elements.Count;

            // success stays true only if every element yields a nonzero slot; otherwise the
            // elements of this pass are dropped and the loop runs again in full on the next tick.
            for (int i = 0; i < numBakeElements; ++i)
            {
                int id = GetUniqueID();
                string filename = GetUniqueFilename(i + 1);
                StringBuilder name = new StringBuilder(32);

                int slot = GetBakeElement(i, id, filename, name, false, ref width, ref height);
                if (slot == 0) // 0 is an error
                {
                    Logger.Log("GetBakeElement returned error.");
                    success = false;
                    continue;
                }
                else
                {
                    RenderElement e = new RenderElement(id, name.ToString(), filename, ElementType.BakeElement);
                    e.depth = GetDepth(id);
                    elements.Add(e);
                }
            }

            if (!success)
                elements.RemoveRange(found, elements.Count - found);
            this.gotBakeElements = success;
            return success;
        }
    }
}
