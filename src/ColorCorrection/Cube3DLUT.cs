/*
 * Holds a 3D color lookup table and registers it with the native library, which returns a numeric
 * ID. Initialize copies the caller's cube of RGB triples into a cube one larger on each axis and
 * then calls Set_LUT. DeleteLUT later frees the native table by that ID.
 */
using System;

namespace VFBPlus2.ColorCorrection
{
    public class Cube3DLUT
    {
        [System.Runtime.InteropServices.DllImport("VFBPlus2.dlx", EntryPoint = "Create3DLUT")]
        private static unsafe extern int Create3DLUT(int size, float* values);

        [System.Runtime.InteropServices.DllImport("VFBPlus2.dlx", EntryPoint = "DeleteLUT")]
        private static extern void DeleteLUT(int id);

        public string Name;
        public string Filename;
        public int Size;
        internal float[] Values;
        internal int ID;

        public void Initialize(int size, float[] values)
        {
            // Each axis gets one extra entry that repeats the last real entry. The source is read
            // as (r + g*size + b*size*size)*3, red fastest. For example, size 2 gives paddedSize
            // 3, so Values holds 27 triples (81 floats), and index 2 on any axis reads source
            // index 1.
            int paddedSize = size + 1;
            Values = new float[paddedSize * paddedSize * paddedSize * 3];
            Size = size;
            int count = 0;
            for (int b = 0; b < paddedSize; b++)
            {
                int bb = b == size ? b - 1 : b;
                int bbs = bb * size * size;
                for (int g = 0; g < paddedSize; g++)
                {
                    int gg = g == size ? g - 1 : g;
                    int ggs = gg * size;
                    int ofs = ggs + bbs;
                    for (int r = 0; r < paddedSize; r++)
                    {
                        int rr = r == size ? r - 1 : r;
                        int rrs = (rr + ofs) * 3;

                        Array.Copy(values, rrs, Values, count, 3);
                        count += 3;
                    }
                }

            }
            Set_LUT();
        }
        public unsafe void Set_LUT()
        {
            // The array is pinned only for the native call.
            fixed (float* valuesPtr = Values)
            {
                ID = Create3DLUT(Size, valuesPtr);
            }
        }
        public void DeleteLUT()
        {
            // An ID of 0 is treated as "nothing registered", so no native delete is made.
            if (ID != 0)
                DeleteLUT(ID);
        }
    }
}
