// Stand-in for Unity.IO.Compression's DeflateStream: hands on to System.IO.Compression.DeflateStream.
using System;
using System.IO;

namespace Unity.IO.Compression
{
	public class DeflateStream : Stream
	{
		private readonly System.IO.Compression.DeflateStream inner;

		public DeflateStream(Stream stream, CompressionMode mode)
		{
			inner = new System.IO.Compression.DeflateStream(stream, mode == CompressionMode.Compress
				? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress);
		}

		public override bool CanRead => inner.CanRead;
		public override bool CanSeek => false;
		public override bool CanWrite => inner.CanWrite;
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public override void Flush() => inner.Flush();
		// Fills the buffer as far as the data goes: callers read a whole block with one call.
		public override int Read(byte[] buffer, int offset, int count) => inner.ReadAtLeast(new Span<byte>(buffer, offset, count), count, false);
		public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();

		protected override void Dispose(bool disposing)
		{
			if (disposing) inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
