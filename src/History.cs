/*
 * Keeps an ordered list of image entries and two selected positions, A and B, which it pushes into
 * the viewer (Root.VFB) as ImageA and ImageB. Most Add methods first prune one entry if the list
 * has reached the configured limit. They then build and initialize an entry of one kind and append
 * it through AddImage, which makes it A and raises ImageAdded. Deletion goes through DeleteEntry,
 * which disposes the entry, clears viewer references and shifts indexes. The wrappers around it
 * then repair A, refresh the viewer and toolbar and raise ImageRemoved. A live render or bake is
 * also held in tempImageEntry until CloseImage closes it and clears Root.IsRendering.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VFBPlus2
{
    using VFBPlus2.ColorCorrection;

    public class History
    {
        /// <summary>
        /// Filled only by AddRenderer; Dictionary.Add throws on a repeated id.
        /// </summary>
        private Dictionary<int, RendererType> renderers;
        private List<ImageEntry> images;
        /// <summary>
        /// Positions into images; both start at 0 even while the list is empty, and
        /// DeleteAllEntries sets both to -1, so only SetA and SetB check them against the list.
        /// </summary>
        private int indexA, indexB;
        /// <summary>
        /// Set by AddLiveEntry and AddLiveBake and read and cleared by CloseImage.
        /// </summary>
        internal ImageEntry tempImageEntry;

        public event EventHandler ImageAdded;
        public event EventHandler ImageRemoved;
        public event EventHandler IndexAChanged;
        public event EventHandler IndexBChanged;

        public Dictionary<int, RendererType> Renderers
        {
            get { return renderers; }
        }
        /// <summary>
        /// Replacing the list does not touch indexA, indexB or the viewer's images, so they may no
        /// longer match the new list.
        /// </summary>
        public List<ImageEntry> Images
        {
            get { return images; }
            set { images = value; }
        }
        public int Count
        {
            get { return images.Count; }
        }
        public int IndexA
        {
            get { return indexA; }
            private set { indexA = value; }
        }
        /// <summary>
        /// No setter; indexB changes only through SetB, DeleteEntry and DeleteAllEntries.
        /// </summary>
        public int IndexB
        {
            get { return indexB; }
        }

        public History()
        {
            renderers = new Dictionary<int, RendererType>(1);
            images = new List<ImageEntry>();

            indexA = 0;
            indexB = 0;
        }


        /// <summary>
        /// A becomes the new last index without going through SetA, so IndexAChanged is not raised
        /// and the toolbar is not updated. ImageAdded fires before the viewer receives the entry,
        /// so handlers still see the previous ImageA.
        /// </summary>
        internal void AddImage(ImageEntry image)
        {
            images.Add(image);
            IndexA = images.Count - 1;

            if (ImageAdded != null)
                ImageAdded(this, EventArgs.Empty);

            Root.VFB.ImageA = image;
        }

        /// <summary>
        /// Closes the live render or bake (Root.PostRender closes a render); with none held,
        /// tempImageEntry is null and this call throws.
        /// </summary>
        public void CloseImage()
        {
            Logger.Log("Entered CloseImage");
            tempImageEntry.Close();
            tempImageEntry = null;
            Root.IsRendering = false;
        }

        public void AddLiveEntry(
            string maxFileName,
            RendererType rendererType,
            object rendererInstance)
        {
            Logger.Log("Adding new RenderImage");

            // Removes at most one entry, making room for the one added below.
            PruneHistory();

            var entry = new RenderImageEntry();
            // Held and flagged before Initialize runs, so if Initialize throws, tempImageEntry is
            // already set and IsRendering stays true.
            tempImageEntry = entry;
            Root.IsRendering = true;
            entry.MaxFilename = maxFileName;
            entry.Renderer = rendererType;
            entry.RendererInstance = rendererInstance;
            entry.Initialize();

            AddImage(entry);
        }

        public void AddLiveBake(
            string maxFileName,
            RendererType rendererType,
            object rendererInstance)
        {
            Logger.Log("Adding new BakeImage");
            PruneHistory();

            // Unlike AddLiveEntry, this entry is never passed to AddImage. It lives only in
            // tempImageEntry and does not enter images, although PruneHistory has already run.
            var entry = new BakeImageEntry();
            tempImageEntry = entry;
            Root.IsRendering = true;
            entry.MaxFilename = maxFileName;
            entry.Renderer = rendererType;
            entry.RendererInstance = rendererInstance;
            entry.Initialize();
        }

        /// <summary>
        /// No PruneHistory call here, so the list can briefly hold one entry over the limit before
        /// DeleteCurrentEntry removes it again.
        /// </summary>
        internal void AddCCBatchImage(string inFile, string outFile, ColorInfo cc)
        {
            // creates a new FileImage and adds it to the image list
            // modifies image display color correction and saves image
            // removes image from list.

            // load image from file into entry
            FileImageEntry entry = new FileImageEntry();
            if (!entry.InitFromFile(inFile))
            {
                Logger.Log("Failed to initialize " + inFile);
                entry.Dispose();
                return;
            }

            // A null cc keeps whatever CCInfo the entry has after loading.
            if (cc != null)
            {
                entry.CCInfo = cc;
            }

            AddImage(entry);

            // save it
            if (!entry.SaveToFile(outFile, true, true, 0))
            {
                // A failed save is only logged; the entry is still removed below.
                Logger.Log("Failed to save " + inFile);
            }

            // AddImage made the entry current, so removing it puts A back on the last entry.
            DeleteCurrentEntry();
        }

        internal void AddFromFile()
        {
            Logger.Log("Adding new FileImage");
            PruneHistory();

            var entry = new FileImageEntry();

            // When Initialize returns false nothing is added, but PruneHistory has already run, so
            // the history can lose an entry for nothing.
            if (!entry.Initialize())
            {
                entry.Dispose();
                return;
            }

            AddImage(entry);
        }

        internal bool AddFromFile(string inFile)
        {
            Logger.Log($"Adding new FileImage: {inFile}");
            PruneHistory();

            var entry = new FileImageEntry();

            if (!entry.InitFromFile(inFile))
            {
                entry.Dispose();
                return false;
            }

            AddImage(entry);
            return true;
        }

        /// <summary>
        /// Returns null when the file set cannot be loaded; LoadExistingHistory relies on that to
        /// skip the file.
        /// </summary>
        internal CacheImageEntry AddFromVfbCache(string cacheFile)
        {
            Logger.Log($"Adding new VFB cache: {cacheFile}");
            PruneHistory();

            var entry = new CacheImageEntry();

            if (!entry.InitFromFileSet(cacheFile))
            {
                Logger.Log($"Failed to create entry: {cacheFile}");
                entry.Dispose();
                return null;
            }
            Logger.Log($"Entry created: {cacheFile}");
            AddImage(entry);
            return entry;
        }

        internal bool AddFromClipboard()
        {
            bool containsImage = Clipboard.ContainsImage();

            // Checked before PruneHistory, so an empty clipboard costs no history entry.
            if (!containsImage)
            {
                Logger.Log("Clipboard does not contain an image. Returning.");
                return false;
            }

            Logger.Log("Adding new ClipboardImage");
            PruneHistory();

            var entry = new ClipboardImageEntry();
            entry.Initialize();
            AddImage(entry);
            return true;
        }

        public void AddViewportGrab(string maxFileName)
        {
            Logger.Log("Adding new ViewportImage");
            PruneHistory();

            var entry = new ViewportImageEntry();
            entry.MaxFilename = maxFileName;
            entry.Initialize();

            AddImage(entry);
        }

        /// <summary>
        /// Returns the position AddImage just gave the entry, Count - 1.
        /// </summary>
        public int AddMaxscriptBitmap()
        {
            Logger.Log("Adding new MAXScriptImage");
            PruneHistory();

            var entry = new MaxscriptImageEntry();
            entry.Initialize();

            AddImage(entry);
            return indexA;
        }

        public void AddRenderer(int id, string name, string properties)
        {
            RendererType type = new RendererType(name, properties);
            renderers.Add(id, type);
        }

        /// <summary>
        /// A throws when the list is empty or the index is out of range. On success it updates the
        /// viewer, refreshes the toolbar's image properties and then raises IndexAChanged.
        /// </summary>
        public void SetA(int index)
        {
            if (images.Count == 0)
                throw new Exception("Attempted to set image A when no images are stored.");
            if (index >= images.Count || index < 0)
                throw new Exception("Invalid image index.");

            IndexA = index;
            Root.VFB.ImageA = images[indexA];
            Root.Toolbar.UpdateImageProperties();

            if (IndexAChanged != null)
                IndexAChanged(this, EventArgs.Empty);
        }
        public void SetB(int index)
        {
            if (images.Count == 0)
                throw new Exception("Attempted to set image B when no images are stored.");
            if (index >= images.Count || index < 0)
                throw new Exception("Invalid image index.");

            indexB = index;
            Root.VFB.ImageB = images[indexB];
            Root.Toolbar.UpdateImageProperties();

            if (IndexBChanged != null)
                IndexBChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Previous and Next clamp instead of wrapping: with 5 images and A at 4, Next calls
        /// SetA(4). First and Last still throw through SetA on an empty list. Enum values not
        /// listed here do nothing.
        /// </summary>
        internal void SetA(IndexType type)
        {
            switch (type)
            {
                case IndexType.First:
                    {
                        SetA(0);
                        break;
                    }
                case IndexType.Last:
                    {
                        SetA(Images.Count - 1);
                        break;
                    }
                case IndexType.Previous:
                    {
                        SetA(Math.Max(0, indexA - 1));
                        break;
                    }
                case IndexType.Next:
                    {
                        SetA(Math.Min(Images.Count - 1, indexA + 1));
                        break;
                    }
            }
        }
        /// <summary>
        /// Mirrors SetA(IndexType) for B, with the same clamping.
        /// </summary>
        internal void SetB(IndexType type)
        {
            switch (type)
            {
                case IndexType.First:
                    {
                        SetB(0);
                        break;
                    }
                case IndexType.Last:
                    {
                        SetB(Images.Count - 1);
                        break;
                    }
                case IndexType.Previous:
                    {
                        SetB(Math.Max(0, indexB - 1));
                        break;
                    }
                case IndexType.Next:
                    {
                        SetB(Math.Min(Images.Count - 1, indexB + 1));
                        break;
                    }
            }
        }

        /// <summary>
        /// Removes the entry, clears viewer references to it and shifts the indexes above it. The
        /// ImageRemoved event is left to the caller.
        /// </summary>
        internal void DeleteEntry(int index)
        {
            Logger.Log($"Deleting entry {index}");

            if (index < 0 || index >= images.Count)
            {
                Logger.Log("Index is invalid, returning.");
                return;
            }

            var image = images[index];

            // Clears image A and B if they show this image
            if (image == Root.VFB.ImageB)
            {
                Root.VFB.SplitActive = false;
                Root.VFB.ImageB = null;
            }
            if (image == Root.VFB.ImageA)
            {
                Root.VFB.ImageA = null;
            }

            // Disposes and deletes the image
            images[index].Dispose();
            images.RemoveAt(index);
            // Only indexes above the removed one shift. For example, with A at 3, deleting 1 moves
            // A to 2, which is the same entry. An index equal to the removed one is left as is and
            // now names the next entry or lies past the end, so callers must repair A; B is not
            // repaired.
            if (indexA > index)
                indexA--;
            if (indexB > index)
                indexB--;
        }

        public void DeleteEntryExternal(int index)
        {
            // Deleting the current A needs the viewer to get a new ImageA, which
            // DeleteCurrentEntry handles.
            if (index == indexA)
            {
                DeleteCurrentEntry();
                return;
            }

            DeleteEntry(index);
            if (indexA >= images.Count)
                IndexA = images.Count - 1;

            Root.VFB.Invalidate();
            Root.Toolbar.Update();

            if (ImageRemoved != null)
                ImageRemoved(this, EventArgs.Empty);

        }
        internal void DeleteCurrentEntry()
        {
            // A keeps its position, so the following entry becomes A. With 5 images and A at 2, A
            // then shows the former entry 3. If A was last, for example 4 of 5, it is clamped to
            // 3. On an empty list A becomes -1 and the viewer is only invalidated.
            DeleteEntry(indexA);
            if (indexA >= images.Count)
                IndexA = images.Count - 1;

            if (images.Count > 0)
                Root.VFB.ImageA = images[indexA];
            else
                Root.VFB.Invalidate();

            Root.Toolbar.Update();

            if (ImageRemoved != null)
                ImageRemoved(this, EventArgs.Empty);
        }
        public void DeleteAllEntries(bool quiet)
        {
            // Unless quiet, any answer other than OK leaves everything in place.
            if (!quiet && !MessageBoxExt.ShowMessage(
                Resources.DeleteAllImages,
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Exclamation).Equals(DialogResult.OK))
                return;

            // DeleteEntry clears the viewer's A and B as each entry goes, and the list ends empty.
            while (images.Count > 0)
                DeleteEntry(0);

            indexA = indexB = -1;
            Root.Toolbar.Update();

            if (ImageRemoved != null)
                ImageRemoved(this, EventArgs.Empty);
        }

        public int GetImageID(int index)
        {
            // Throws if the index is out of range or the entry has no elements.
            return images[index].Elements[0].id;
        }

        private void PruneHistory()
        {
            // Removes at most one entry. With a limit of 10 and 10 images, it deletes index 9 when
            // discardLastImage is set and index 0 otherwise. With a limit of 0 and an empty list,
            // DeleteEntry gets -1 or 0, logs it as invalid and returns. No ImageRemoved is raised
            // and A is not repaired; the following AddImage resets A.
            if (images.Count >= Root.Settings.maxHistorySize)
            {
                int index = Root.Settings.discardLastImage ? images.Count - 1 : 0;
                DeleteEntry(index);
            }
        }

        internal void LoadExistingHistory()
        {
            string cacheDir = Root.Settings.historyPath;

            String[] cacheFiles = System.IO.Directory.GetFiles(
               cacheDir, @"VFBPlus2_*_0.vfb");

            Logger.Log("Found {0} cached images to load.", cacheFiles.Length);

            // Array.Sort uses the default string comparer. When there are more files than the
            // limit, the reverse, resize and reverse steps keep the last ones in sorted order. For
            // example, with 12 files and a limit of 10, the first 2 are dropped.
            Array.Sort(cacheFiles);
            if (cacheFiles.Length > Root.Settings.maxHistorySize)
            {
                Logger.Log("Culling to {0}.", Root.Settings.maxHistorySize);
                Array.Reverse(cacheFiles);
                Array.Resize(ref cacheFiles, Root.Settings.maxHistorySize);
                Array.Reverse(cacheFiles);
            }

            foreach (string cacheFile in cacheFiles)
            {           
                // Entries already in the history count toward the limit. Stopping here also means
                // the PruneHistory inside AddFromVfbCache never removes anything during loading.
                if (images.Count >= Root.Settings.maxHistorySize)
                    return;

                var entry = AddFromVfbCache(cacheFile);
                // A failed load returns null and is skipped. Loaded entries stay in the list with
                // their elements unloaded.
                if (entry != null)
                    entry.UnloadAllElements();
            }
        }
    }
}
