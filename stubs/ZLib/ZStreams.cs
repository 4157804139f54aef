// Stands in for ComponentAce.Compression.Libs.ZLib (ZOutputStream, ZInputStream), of which only
// ZStreamException.cs is in the repo. Only the members MPSClient calls; the zlib format itself is
// done by DotNetZip's Ionic.Zlib.ZlibStream.
using System.IO;
using Ionic.Zlib;

namespace ComponentAce.Compression.Libs.ZLib
{
    /// <summary>Writes a zlib stream into the given stream at the given level (0-9).</summary>
    public class ZOutputStream
    {
        private readonly Stream _out;
        private ZlibStream _z;

        public ZOutputStream(Stream output, int level)
        {
            _out = output;
            _z = new ZlibStream(output, CompressionMode.Compress, (CompressionLevel)level, true);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _z.Write(buffer, offset, count);
        }

        /// <summary>Ends the zlib stream; the output stream stays open.</summary>
        public void Finish()
        {
            if (_z != null)
            {
                _z.Close();
                _z = null;
            }
        }

        public void Close()
        {
            Finish();
            _out.Close();
        }
    }

    /// <summary>Reads the inflated bytes of a zlib stream.</summary>
    public class ZInputStream
    {
        private readonly Stream _in;
        private readonly ZlibStream _z;

        public ZInputStream(Stream input)
        {
            _in = input;
            _z = new ZlibStream(input, CompressionMode.Decompress, true);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return _z.Read(buffer, offset, count);
        }

        public void Close()
        {
            _z.Close();
            _in.Close();
        }
    }
}
