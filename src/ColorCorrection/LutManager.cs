/*
 * Reads 3D lookup tables from text files with TITLE, DOMAIN_MIN/DOMAIN_MAX and LUT_3D_SIZE
 * headers, and reports whether a given table object is still held somewhere in the application.
 * ParseCube3DLUTFile walks the lines once, checks the domain headers through ParseDomain, and
 * collects value triples after the size header. It then checks the value count and hands the flat
 * array to Cube3DLUT.Initialize. IsLutReferenced compares by reference only, so two tables loaded
 * from the same file count as distinct.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace VFBPlus2.ColorCorrection
{
    public class LutManager
    {

        /// <summary>
        /// Expects a keyword followed by three numbers, so "DOMAIN_MAX 1 1 1" gives {1,1,1}. With
        /// fewer than four tokens it returns zeros, which the DOMAIN_MIN check accepts and the
        /// DOMAIN_MAX check rejects. The invariant culture makes the dot the decimal separator
        /// regardless of system locale.
        /// </summary>
        public static float[] ParseDomain(String input)
        {
            float[] domain = new float[3];
            String[] parts = input.Split(new String[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length >= 4)
            {
                domain[0] = float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
                domain[1] = float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
                domain[2] = float.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture);
            }

            return domain;
        }

        public static bool IsLutReferenced(Cube3DLUT lut)
        {
            if (lut == null)
            {
                throw new ArgumentNullException("LUT is null at IsLutReferenced");
            }

            // check global LUT
            if ((object)ColorInfo.Global.LUT3D == (object)lut || (ColorInfo.ClipboardBuffer != null && (object)ColorInfo.ClipboardBuffer.LUT3D == (object)lut))
            {
                return true;
            }

            // check history
            foreach (ImageEntry image in Root.History.Images)
            {
                // History images count only when their color info is unique; other images are not
                // checked here.
                if (image.CCInfo.IsUnique() && (object)image.CCInfo.LUT3D == (object)lut)
                {
                    return true;
                }
            }

            // check view entries
            foreach (ColorInfoByViewEntry entry in ColorInfo.ViewColorInfos.Values)
            {
                if ((object)entry.Value.LUT3D == (object)lut)
                {
                    return true;
                }
            }

            return false;
        }

        public static Cube3DLUT ParseCube3DLUTFile(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new Exception(String.Format(Resources.LUTNotFound, filename));
            }

            Cube3DLUT lut = new Cube3DLUT();
            lut.Filename = filename;

            String[] lines = File.ReadAllLines(filename);

            bool is3DLUT = false;
            List<float> values = new List<float>();
            int tableSize = 0;
            char[] delimiters = new char[] { ' ' };

            foreach (String line in lines)
            {
                // ignore comments
                if (line.StartsWith("#") || line.Length < 3) { continue; }

                // Substring(6) drops the keyword and one separator, then surrounding double quotes
                // are trimmed, so TITLE "Warm" becomes Warm.
                if (line.StartsWith("TITLE"))
                {
                    lut.Name = line.Substring(6).Trim(new char[] { '"' });
                }
                else if (line.StartsWith("DOMAIN_MIN"))
                {
                    // Only the unit domain is accepted: any non-zero minimum or any maximum other
                    // than one aborts the load.
                    float[] d = ParseDomain(line);
                    if (d[0] != 0 || d[1] != 0 || d[2] != 0)
                    {
                        throw new Exception(Resources.LUTDomainError);
                    }
                }
                else if (line.StartsWith("DOMAIN_MAX"))
                {
                    float[] d = ParseDomain(line);
                    if (d[0] != 1 || d[1] != 1 || d[2] != 1)
                    {
                        throw new Exception(Resources.LUTDomainError);
                    }
                }
                else if (line.StartsWith("LUT_1D_SIZE"))
                {
                    throw new Exception(Resources.LUTDimensionError);
                }
                else if (line.StartsWith("LUT_3D_SIZE"))
                {
                    // Substring(12) skips the keyword and one separator, so "LUT_3D_SIZE 33" gives
                    // 33; every later line not matching a header is read as a data row.
                    tableSize = int.Parse(line.Substring(12).Trim());
                    is3DLUT = true;
                }
                else if (is3DLUT)
                {
                    // Rows are split on single spaces and only the first three tokens are read;
                    // any further columns are ignored.
                    String[] parts = line.Split(delimiters);
                    values.Add(float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture));
                    values.Add(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
                    values.Add(float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            if (!is3DLUT)
            {
                throw new Exception(Resources.LUTHeaderNotFound);
            }

            // Each of size³ entries holds an RGB triple, so size 33 needs 33*33*33*3 = 107811
            // values.
            if (values.Count != tableSize * tableSize * tableSize * 3)
            {
                throw new Exception(String.Format(Resources.LUTValueMismatch, tableSize * tableSize * tableSize * 3, values.Count));
            }

            // if no Title was present, use filename instead
            if (string.IsNullOrEmpty(lut.Name))
            {
                try
                {
                    lut.Name = Path.GetFileName(filename);
                }
                catch
                {
                    lut.Name = "Untitled LUT";
                }
            }

            // Values are passed in file order as one flat array alongside the edge length.
            lut.Initialize(tableSize, values.ToArray());

            return lut;
        }
    }
}
