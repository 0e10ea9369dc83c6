/// <summary>
/// Derives the licence key parameters' key and IV from their password. The routine and its
/// constants are hidden and not in the code.
/// </summary>
internal static class bwf
{
	public static void wyy(ProtectedKeySettings settings) => throw new NotSupportedException("The licence key derivation is not in the code.");
}
