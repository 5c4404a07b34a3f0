/*
 * Frames one record as a 4-byte CRC32, a 2-byte type, a 2-byte length and up to 65535 data bytes.
 * The constructor builds the type-and-length header and computes the checksum over it and then
 * over the data. Writing then just emits these bytes, and reading rebuilds the record from the
 * fields it reads and compares checksums.
 */
using System;
using System.IO;

namespace LogQueueLib.Models
{
    public class Record
    {
        public const UInt32 MaxDataLength = 65535;
        public const UInt32 HeaderSize = 8; // crc32+dataType+dataLen

        private readonly UInt32 _crc32;
        private readonly UInt16 _dataLen;
        private readonly byte[] _header;

        public UInt16 DataType { get; private set; }

        public byte[] Data { get; private set; }

        public Int64 FullSize
        {
            // Total bytes on disk; a 10-byte payload takes 18.
            get { return HeaderSize + Data.Length; }
        }

        public Record(UInt16 dataType, byte[] data)
        {
            DataType = dataType;
            Data = data;

            if (Data.Length > MaxDataLength)
                throw new ArgumentException("Data is too large");
            _dataLen = (ushort)Data.Length;

            _header = new byte[HeaderSize - 4];
            using (var bw = new BinaryWriter(new MemoryStream(_header)))
            {
                bw.Write(DataType);
                bw.Write(_dataLen);
            }

            // Passing the previous result continues one checksum across the header and then the
            // data.
            _crc32 = Crc32(_header);
            _crc32 = Crc32(Data, _crc32);
        }

        public Int64 ToBinaryWriter(BinaryWriter bw)
        {
            bw.Write(_crc32);
            bw.Write(_header);
            bw.Write(Data);
            // Returns the number of bytes written, which equals FullSize.
            return _dataLen + HeaderSize;
        }

        public static Record FromBinaryReader(BinaryReader br)
        {
            try
            {
                var crc32 = br.ReadUInt32();
                var dataType = br.ReadUInt16();
                var dataLen = br.ReadUInt16();
                var data = br.ReadBytes(dataLen);
                var record = new Record(dataType, data);
                // A checksum mismatch, like a stream that ends inside the fixed fields, surfaces
                // as InvalidDataException, which the segment scan treats as the end of valid data.
                if (crc32 != record._crc32)
                    throw new InvalidDataException("CRC error while reading record");
                return record;
            }
            catch (EndOfStreamException ex)
            {
                throw new InvalidDataException("Can't read record - EOS", ex);
            }
        }

        public static uint Crc32(byte[] data, uint previousCrc32 = 0)
        {
            var crc32 = ~previousCrc32;
            for (int i = 0, dlen = data.Length; i < dlen; ++i)
            {
                // Each byte is folded in as two 4-bit steps, low nibble first, using the 16-entry
                // table.
                crc32 = Lut[(crc32 ^ (data[i] >> 0)) & 0x0f] ^ (crc32 >> 4);
                crc32 = Lut[(crc32 ^ (data[i] >> 4)) & 0x0f] ^ (crc32 >> 4);
            }
            return ~crc32;
        }

        private static readonly UInt32[] Lut = {
            0, 498536548, 997073096, 651767980, 1994146192, 1802195444, 1303535960, 1342533948,
            3988292384, 4027552580, 3604390888, 3412177804, 2607071920, 2262029012, 2685067896, 3183342108 };
    }
}
