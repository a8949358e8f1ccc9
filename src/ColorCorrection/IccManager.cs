/*
 * Wraps native ICC transform calls that create and delete transforms by integer id. It also
 * formats the last color management error into a user message and scans every holder of a
 * ColorInfo to tell whether a transform id is still in use.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace VFBPlus2.ColorCorrection
{
	internal static class IccManager
	{
		[DllImport("VFBPlus2.dlx", CharSet = CharSet.Ansi)]
		internal static extern int CreateIccTransform(string filename, int intent, bool compensateBlackpoint);

		[DllImport("VFBPlus2.dlx")]
		internal static extern void DeleteIccTransform(int id);

		[DllImport("VFBPlus2.dlx")]
		private static extern void GetLastCmsError(ref int code, StringBuilder sb, int bufferLength);

		internal static string GetLastCmsError(out int code)
		{
			int errorCode = 0;
			StringBuilder messageBuffer = new StringBuilder(1024);

			// The native side is told a length one less than the buffer capacity: 1023 of 1024.
			GetLastCmsError(ref errorCode, messageBuffer, messageBuffer.Capacity - 1);

			// Error code 9 gets an extra hint line about RGB profiles, and other codes pass
			// through unchanged.
			if (errorCode == 9)
			{
				messageBuffer.AppendLine().AppendLine("The profile must be in RGB color space.");
			}

			code = errorCode;
			// The result reads as the localized failure text with the code, then a blank line,
			// then the native message.
			return String.Format("{0} (code {1}):{2}{2}{3}", Resources.IccLoadFailed, code, Environment.NewLine, messageBuffer.ToString());
		}

		/// <summary>
		/// Used to determine if the profile delete option should be allowed. If it's in use you don't want to just remove it.
		/// </summary>
		/// <param name="iccTransformId"></param>
		/// <returns></returns>
		public static bool IsIccReferenced(int iccTransformId)
		{
			if (iccTransformId == 0)
				throw new ArgumentNullException("IsIccReferenced called with transform Id 0.");

			// The global settings and the clipboard copy both count as references; the clipboard
			// buffer may be null.
			if (ColorInfo.Global.IccTransformId == iccTransformId || 
				(ColorInfo.ClipboardBuffer != null && ColorInfo.ClipboardBuffer.IccTransformId == iccTransformId))
				return true;

			foreach (ImageEntry image in Root.History.Images)
			{
				if (image.CCInfo.IsUnique())
				{
					if (image.CCInfo.IccTransformId == iccTransformId)
						return true;
				}
			}

			// Per-view color infos are checked last, and the scan returns at the first match.
			foreach (ColorInfoByViewEntry entry in ColorInfo.ViewColorInfos.Values)
			{
				if (entry.Value.IccTransformId == iccTransformId)
					return true;
			}

			// Not in use
			return false;
		}
	}
}
