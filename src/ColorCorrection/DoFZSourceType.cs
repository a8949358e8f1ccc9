namespace VFBPlus2.ColorCorrection
{
	/// <summary>
	/// Values of ColorInfo.ZSourceType: where the depth of field takes its depth from.
	/// </summary>
	internal static class DoFZSourceType
	{
		public const int Element = 1, External = 2, None = 3;
	}
}
