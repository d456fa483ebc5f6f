/// <summary>
/// Computes a 32-bit FNV-1a hash over the string's UTF-16 chars, with wrapping multiplication; null
/// yields zero.
/// </summary>
sealed class Fnv1aHash
{
	// Fowler/Noll/Vo hashing.
	internal static uint Compute(string s)
	{
		uint hash = default;
		if (s != null)
		{
			hash = 2166136261;
			for (int i = 0; i < s.Length; i++)
				hash = ((uint)s[i] ^ hash) * 16777619;
		}
		return hash;
	}
}
