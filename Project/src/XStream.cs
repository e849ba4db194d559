using System.IO;

namespace Project
{
    /// <summary>
    /// Writes and reads the values of the saved state in binary, each Read taking back what the
    /// matching Write wrote. A read past the end of the stream throws EndOfStreamException.
    /// </summary>
    static class XStream
    {
        public static void Write(Stream stream, long value)
        {
            new BinaryWriter(stream).Write(value);
        }

        public static void Write(Stream stream, string value)
        {
            new BinaryWriter(stream).Write(value);
        }

        public static void Write(Stream stream, int value)
        {
            new BinaryWriter(stream).Write(value);
        }

        public static void Write(Stream stream, bool value)
        {
            new BinaryWriter(stream).Write(value);
        }

        public static void Write(Stream stream, double value)
        {
            new BinaryWriter(stream).Write(value);
        }

        public static long ReadLong(Stream stream)
        {
            return new BinaryReader(stream).ReadInt64();
        }

        public static string ReadString(Stream stream)
        {
            return new BinaryReader(stream).ReadString();
        }

        public static int ReadInt(Stream stream)
        {
            return new BinaryReader(stream).ReadInt32();
        }

        public static bool ReadBool(Stream stream)
        {
            return new BinaryReader(stream).ReadBoolean();
        }

        public static double ReadDouble(Stream stream)
        {
            return new BinaryReader(stream).ReadDouble();
        }
    }
}
