/*
 * Picks a stream direction; Decompress is 0, so the default value.
 */
namespace Unity.IO.Compression
{
	public enum CompressionMode
	{
		Decompress = 0,
		Compress,
	}
}
