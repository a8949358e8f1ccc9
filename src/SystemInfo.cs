/*
 * Gathers machine details on construction: machine name, processor name and speed from the
 * registry, core count and a readable Windows name. RAM and the two Max values stay null until
 * SetMaxInfo supplies them. GetValue returns any of these by the field names listed in
 * infoStrings, so callers can walk that list to read every entry.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace VFBPlus2
{
    public class SystemInfo
    {
        public string PCName;
        public string CPUType;
        public string CPUSpeed;
        public string CPUNumCores;
        public string TotalRAM;
        public string OSVersion;
        public string OSPlatform;
        public string MaxRelease;
        public string MaxVersion;

        /// <summary>
        /// Takes the integer before the first dot of MaxVersion, divides it by 1000 and adds 1998,
        /// so "12000.0" gives 12 and then 2010. Throws if MaxVersion is still null or that part is
        /// not numeric.
        /// </summary>
        public int MaxReleaseYear
        {
            get
            {
                string[] maxVersion = MaxVersion.Split('.');
                int cycle = int.Parse(maxVersion[0]) / 1000;
                return 1998 + cycle;
            }
        }

        /// <summary>
        /// Reads processor 0 only. A missing key or value throws inside the try, so both fields
        /// fall back to "unknown". The MHz value becomes gigahertz with two decimals, so 3400 gives
        /// "3.40 Ghz".
        /// </summary>
        void GetCpuName()
        {
            RegistryKey localKey = Registry.LocalMachine;
            RegistryKey subKey = localKey.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0");

            try
            {
                CPUType = subKey.GetValue("ProcessorNameString").ToString();
                CPUSpeed = ((int)subKey.GetValue("~MHz") / 1000f).ToString("f2") + " Ghz";
            }
            catch
            {
                CPUType = "unknown";
                CPUSpeed = "unknown";
            }
            finally
            {
                if (subKey != null) subKey.Close();
                localKey.Close();
            }
        }

        /// <summary>
        /// Holds the same names, in the same order, as the GetValue cases.
        /// </summary>
        internal readonly List<string> infoStrings = new List<string>(new string[]{"PCName",
            "CPUType",
            "CPUSpeed",
            "CPUNumCores",
            "TotalRAM",
            "OSVersion",
            "OSPlatform",
            "MaxRelease",
            "MaxVersion"});
        public SystemInfo()
        {
            PCName = Environment.MachineName;

            GetCpuName();

            CPUNumCores = Environment.ProcessorCount.ToString();

            OSVersion = Environment.OSVersion.ToString();

            // Versions that match no case leave OSPlatform null, so the concatenation below yields
            // just "Windows".
            if (Environment.OSVersion.Platform == PlatformID.Win32Windows)
            {
                switch (Environment.OSVersion.Version.Minor)
                {
                    case 0: OSPlatform = "95"; break;
                    case 10:
                            if (Environment.OSVersion.Version.Build == 2222)
                                OSPlatform = "98SE";
                            else
                                OSPlatform = "98";
                        break;
                    case 90: OSPlatform = "Me"; break;
                }
            }
            else if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                switch (Environment.OSVersion.Version.Major)
                {
                    case 3: OSPlatform = "NT 3.51"; break;
                    case 4: OSPlatform = "NT 4.0"; break;
                    case 5:
                        if (Environment.OSVersion.Version.Minor == 0)
                            OSPlatform = "2000";
                        else
                            OSPlatform = "XP";
                        break;
                    case 6:
                        if(Environment.OSVersion.Version.Minor == 0)
                            OSPlatform = "Vista"; 
                        else if(Environment.OSVersion.Version.Minor == 1)
                            OSPlatform = "7";
                        else if(Environment.OSVersion.Version.Minor == 2)
                            OSPlatform = "8";
                        else
                            OSPlatform = "8.1";
                        break;
                }
            }

            // No separator is added, giving for example "Windows7".
            OSPlatform = "Windows" + OSPlatform;
        }

        public void SetMaxInfo(string totalRam, string maxRelease, string maxVersion)
        {
            TotalRAM = totalRam;
            MaxRelease = maxRelease;
            MaxVersion = maxVersion;
        }

        internal string GetValue(string valName)
        {
            switch (valName)
            {
                case "PCName": return PCName;
                case "CPUType": return CPUType;
                case "CPUSpeed": return CPUSpeed;
                case "CPUNumCores": return CPUNumCores;
                case "TotalRAM": return TotalRAM;
                case "OSVersion": return OSVersion;
                case "OSPlatform": return OSPlatform;
                case "MaxRelease": return MaxRelease;
                case "MaxVersion": return MaxVersion;
                // Unknown names give an empty string rather than null or an exception.
                default: return string.Empty;
            }
        }
    }
}
