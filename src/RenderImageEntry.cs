/*
 * Tracks a render in progress. Initialize opens a live native buffer for the main element, adds
 * each active render element the native side fills, and tells the autosaver the render began.
 * UpdateEstimatedRenderTime, called repeatedly, turns native progress into an estimate of the
 * total time, which EstimatedTimeString formats. The estimate starts at TimeSpan.MaxValue as a
 * marker for "not yet known".
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace VFBPlus2
{
    public class RenderImageEntry : ImageEntry
    {
        private TimeSpan estimatedRenderTime;
        private DateTime currentStageStart;
        private TimeSpan completedStagesRenderTime;
        private uint lastProgress;
       
            
        [DllImport("VFBPlus2.dlx")]
        private static extern void InitLiveBuffer(int id, string fName, ref int w, ref int h, ref float PAR);
        [DllImport("VFBPlus2.dlx")]
        protected static extern int GetNumActiveRenderElements();
        [DllImport("VFBPlus2.dlx")]
        protected static extern int GetRenderElement(int index, int newID, string filename, StringBuilder name, bool asCopy);
        [DllImport("VFBPlus2.dlx")]
        private static extern uint GetRenderProgress();

        internal TimeSpan EstimatedRenderTime
        {
            get { return estimatedRenderTime; }
            set { estimatedRenderTime = value; }
        }

        protected internal override bool Initialize()
        {
            base.Initialize();

            estimatedRenderTime = TimeSpan.MaxValue;
            isRendering = true;
            View = GetActiveViewportName(true, out viewNodeHandle);
            CamLinkStateChanged(Root.Settings.camLink);
            renderStartTime = renderStartTimeDT.ToString(ImageEntry.renderStartFormat);

            InitLiveBuffer(elements[0].id, elements[0].filename, ref width, ref height, ref pixelAspect);
            elements[0].depth = GetDepth(elements[0].id);
            originalGamma = GetCurrentGamma();
            GetElements();
            Title = titleString = view;

            Root.AutoSaver.RenderStarted(this);

            return true;
        }

        /// <summary>
        /// Get the render elements that are being actually rendered.
        /// </summary>
        private void GetElements()
        {
            int numElements = GetNumActiveRenderElements();

            for (int i = 0; i < numElements; ++i)
            {
                int id = GetUniqueID();
                string filename = GetUniqueFilename(i + 1);
                StringBuilder name = new StringBuilder(32);

                // A zero slot means native code did not fill this element, so it is skipped and
                // nothing is added; the id and filename drawn for it go unused.
                int slot = GetRenderElement(i, id, filename, name, false);
                if (slot != 0)
                {
                    RenderElement e = new RenderElement(id, name.ToString(), filename, ElementType.RenderElement);
                    e.depth = GetDepth(id);
                    elements.Add(e);
                }
            }

        }

        internal void UpdateEstimatedRenderTime()
        {
            double elapsedTimeMs = DateTime.Now.Subtract(renderStartTimeDT).TotalMilliseconds;
            uint progress = GetRenderProgress();

            // A drop in progress, or no stage start yet, marks a new stage: all the time elapsed
            // so far counts as completed and the stage clock restarts.
            if (progress < lastProgress || currentStageStart == default(DateTime))
            {
                currentStageStart = DateTime.Now;
                completedStagesRenderTime = TimeSpan.FromMilliseconds(elapsedTimeMs);
            }
            lastProgress = progress;

            // Progress is read as a percentage. Example: 60 s of completed stages and 30 s into
            // the current stage at progress 25 give 60 + 30 / 0.25 = 180 s. At progress 0 the
            // estimate is only the completed time.
            float fractionDone = (float)progress / 100.0f;
            estimatedRenderTime = completedStagesRenderTime;

            if (fractionDone > 0.0f)
            {
                double timeInStageMs = DateTime.Now.Subtract(currentStageStart).TotalMilliseconds;
                estimatedRenderTime += TimeSpan.FromMilliseconds(timeInStageMs / fractionDone);
            }
        }

        public string EstimatedTimeString
        {
            get
            {
                if (estimatedRenderTime == TimeSpan.MaxValue)
                    return string.Empty;

                // Hours come from TotalHours, so an estimate of a day or more is not wrapped;
                // minutes and seconds are the remainders.
                return string.Format(ImageEntry.renderTimeFormat,
                    (int)estimatedRenderTime.TotalHours,
                    estimatedRenderTime.Minutes,
                    estimatedRenderTime.Seconds);
            }
        }
    }
}
