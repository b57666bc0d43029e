namespace Briteto.ContentLibrary.DamageModule
{
	/// <summary>
	/// Damage definition hashes with a fixed meaning: an unnamed definition keeps the hash None
	/// </summary>
	public enum StaticDamageNameHash
	{
		/// <summary>
		/// Zero is the enum default, so an unassigned hash reads as None.
		/// </summary>
		None = 0
	}
}
