/*
 * Gives glare images their own history filenames and carries image-processing progress.
 */
using System;
using System.IO;

namespace VFBPlus2
{
    class GlareImageEntry : FileImageEntry
    {
        protected override string GetUniqueFilename(int offset)
        {
            // E.g. offset 2 gives VFBPlus2GLARE_<timeStamp>_2.vfb in the history folder.
            return Path.Combine(Root.Settings.historyPath,
                string.Format("VFBPlus2GLARE_{0}_{1}.vfb", timeStamp, offset));
        }
    }

    public class ImageProcessingEventArgs : EventArgs
    {
        public ProcessingPhase Stage;
        public float Progress;
        public ImageProcessingEventArgs(int stage, float progress)
        {
            Progress = progress;
            // Casts the raw stage number unchecked.
            Stage = (ProcessingPhase)stage;
        }
    }
}
