/// <summary>
/// The licence code's hidden numbers, by index. Their values are not in the code.
/// </summary>
internal static class ceu
{
	public static int ywt(int index) => throw new NotSupportedException("The licence code's hidden numbers are not in the code.");
}
