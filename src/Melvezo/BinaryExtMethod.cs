using System;
using System.IO;
using System.Text;

namespace Melvezo
{
    /// <summary>
    /// Protocol forms: DateTime as its ToBinary long; a length-checked string as a 7-bit encoded
    /// UTF-8 byte count (-1 for null) and the bytes, the count checked against what is left.
    /// </summary>
    public static class BinaryExtMethod
    {
        public static void Write(this BinaryWriter writer, DateTime value)
        {
            writer.Write(value.ToBinary());
        }

        public static DateTime ReadDateTime(this BinaryReader reader)
        {
            return DateTime.FromBinary(reader.ReadInt64());
        }

        public static void WriteLengthCheckedString(this BinaryWriter writer, string value)
        {
            if (value == null)
            {
                writer.Write7BitEncodedInt(-1);
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(value);
            writer.Write7BitEncodedInt(bytes.Length);
            writer.Write(bytes);
        }

        public static string ReadLengthCheckedString(this BinaryReader reader)
        {
            int length = reader.Read7BitEncodedInt();
            if (length < 0) return null;
            if (reader.GetLengthLeft() < length) reader.ThrowEndOfStream();
            return Encoding.UTF8.GetString(reader.ReadBytes(length));
        }

        public static long GetLengthLeft(this BinaryReader reader)
        {
            return reader.BaseStream.Length - reader.BaseStream.Position;
        }

        public static void ThrowEndOfStream(this BinaryReader reader)
        {
            throw new EndOfStreamException();
        }
    }
}
