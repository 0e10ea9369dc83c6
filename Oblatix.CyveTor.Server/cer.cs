/// <summary>
/// The licence code's hidden strings, by index. Their text is not in the code.
/// </summary>
internal static class cer
{
	public static string ywn(int index) => throw new NotSupportedException("The licence code's hidden strings are not in the code.");
}
