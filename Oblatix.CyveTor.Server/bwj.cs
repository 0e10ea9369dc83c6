/// <summary>
/// The licence code's hidden trace texts. Their text is not in the code.
/// </summary>
internal static class bwj
{
	public static string wzn => throw new NotSupportedException("The licence code's hidden strings are not in the code.");

	public static string wzo => throw new NotSupportedException("The licence code's hidden strings are not in the code.");
}
