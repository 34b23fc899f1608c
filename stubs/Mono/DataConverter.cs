// Stand-in for Mono.DataConverter (Mono's standalone byte-order converter): a small replacement that
// packs and unpacks values in little-endian order, as the FBX model cache stores them.
using System;
using System.Buffers.Binary;

namespace Mono
{
    public abstract class DataConverter
    {
        public static DataConverter LittleEndian { get; } = new LittleEndianConverter();

        public abstract void PutBytes(byte[] dest, int destIdx, float value);
        public abstract void PutBytes(byte[] dest, int destIdx, int value);
        public abstract void PutBytes(byte[] dest, int destIdx, long value);
        public abstract float GetFloat(byte[] data, int index);
        public abstract int GetInt32(byte[] data, int index);
        public abstract long GetInt64(byte[] data, int index);

        public byte[] GetBytes(long value)
        {
            byte[] bytes = new byte[8];
            PutBytes(bytes, 0, value);
            return bytes;
        }

        private sealed class LittleEndianConverter : DataConverter
        {
            public override void PutBytes(byte[] dest, int destIdx, float value) { BinaryPrimitives.WriteSingleLittleEndian(dest.AsSpan(destIdx), value); }
            public override void PutBytes(byte[] dest, int destIdx, int value) { BinaryPrimitives.WriteInt32LittleEndian(dest.AsSpan(destIdx), value); }
            public override void PutBytes(byte[] dest, int destIdx, long value) { BinaryPrimitives.WriteInt64LittleEndian(dest.AsSpan(destIdx), value); }
            public override float GetFloat(byte[] data, int index) { return BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(index)); }
            public override int GetInt32(byte[] data, int index) { return BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(index)); }
            public override long GetInt64(byte[] data, int index) { return BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(index)); }
        }
    }
}
