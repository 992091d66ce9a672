/*
 * Holds one patch file's name, compressed length and checksum. The reader constructor reads the
 * fields in the same order that Save writes them, so Save's output reads back field for field.
 */
using System.IO;

namespace Launcher
{
    public sealed class PatchInformation
    {
        public string FileName { get; set; }
        public long CompressedLength { get; set; }
        public byte[] CheckSum { get; set; }

        public PatchInformation()
        {
        }

        public PatchInformation(BinaryReader reader)
        {
            FileName = reader.ReadString();

            CompressedLength = reader.ReadInt64();
            // The checksum is length-prefixed, matching Save: an Int32 byte count first, then that
            // many bytes.
            CheckSum = reader.ReadBytes(reader.ReadInt32());
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(FileName);

            writer.Write(CompressedLength);
            writer.Write(CheckSum.Length);
            writer.Write(CheckSum);
        }
    }
}
