/// <summary>
/// The Apple key data for Market's receipt check. The store's obfuscator makes this class from the
/// project's key; no key is made here, so the data is empty and no receipt passes the check.
/// </summary>
public class AppleTangle
{
	public static byte[] Data()
	{
		return new byte[0];
	}
}
