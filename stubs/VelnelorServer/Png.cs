// Stand-in for the Velnelor server, for building and running the desktop client here: draws a small avatar
// PNG per user (a colour taken from the user id, with a lighter square in the middle).
using System.IO.Compression;
using System.Text;

namespace Velnelor.StubServer;

public static class Png
{
    public static byte[] Avatar(int userId, int size = 32)
    {
        byte r = (byte)(userId * 37 % 200 + 30), g = (byte)(userId * 91 % 200 + 30), b = (byte)(userId * 53 % 200 + 30);
        var raw = new MemoryStream();
        for (var y = 0; y < size; y++)
        {
            raw.WriteByte(0); // filter: none
            for (var x = 0; x < size; x++)
            {
                var inner = x >= size / 4 && x < size * 3 / 4 && y >= size / 4 && y < size * 3 / 4;
                raw.Write(inner ? [(byte)(255 - r / 3), (byte)(255 - g / 3), (byte)(255 - b / 3)] : [r, g, b]);
            }
        }
        var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        var ihdr = new byte[13];
        BigEndian(ihdr, 0, (uint)size); BigEndian(ihdr, 4, (uint)size);
        ihdr[8] = 8; ihdr[9] = 2; // 8-bit RGB
        Chunk(png, "IHDR", ihdr);
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var head = new byte[8];
        BigEndian(head, 0, (uint)data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
        s.Write(head); s.Write(data);
        var crc = new byte[4];
        BigEndian(crc, 0, Crc32(head.AsSpan(4).ToArray().Concat(data)));
        s.Write(crc);
    }

    static void BigEndian(byte[] a, int at, uint v) { a[at] = (byte)(v >> 24); a[at + 1] = (byte)(v >> 16); a[at + 2] = (byte)(v >> 8); a[at + 3] = (byte)v; }

    static uint Crc32(IEnumerable<byte> bytes)
    {
        var c = 0xFFFFFFFFu;
        foreach (var x in bytes)
        {
            c ^= x;
            for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        }
        return c ^ 0xFFFFFFFFu;
    }
}
