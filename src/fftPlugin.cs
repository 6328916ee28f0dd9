/// <summary>
/// Holds one compile-time string constant, kName, in a static class.
/// </summary>
internal static class fftPlugin
{
	public const string kName = "native";
}
