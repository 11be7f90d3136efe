namespace BrisaFen.Editor.Prefabs
{
	/// <summary>
	/// Switches for the messages written through Console.
	/// </summary>
	internal static class Config
	{
		public static bool DEBUG_WARNING = true;
		public static bool DEBUG_INFO = false;
	}
}
