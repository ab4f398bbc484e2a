/*
 * Builds a short installation id from the current time and random bits, and splits one back into
 * those two numbers. Create interleaves four time bytes with three random bytes, encodes them with
 * ZBase32 and hyphenates the first twelve characters; Decode undoes both steps.
 */
using System;

namespace AlreLio.Utils
{
    public static class InstallId
    {
        public static string Create()
        {
            long ticks = (DateTime.Now.Ticks - 1368667024161) / 1000;
            ticks %= 4294967295;

            // Even indexes take the time bytes low to high and odd indexes the random bytes; ticks
            // 0x12345678 gives a[0]=0x78, a[2]=0x56, a[4]=0x34, a[6]=0x12.
            byte[] a = new byte[7];
            a[0] = (byte)(ticks & 0xFF);
            a[2] = (byte)((ticks >> 8) & 0xFF);
            a[4] = (byte)((ticks >> 16) & 0xFF);
            a[6] = (byte)((ticks >> 24) & 0xFF);

            Random random = new Random((int)DateTime.Now.Ticks);
            // Keeps the value in 0 to 16777215 so three bytes hold it.
            long entropy = (random.Next() % 16777216); // 2**24
            a[1] = (byte)(entropy & 0xFF);
            a[3] = (byte)((entropy >> 8) & 0xFF);
            a[5] = (byte)((entropy >> 16) & 0xFF);

            string id = ZBase32.Encode(a);

            // Only one redraw is made, and the time bytes stay the same.
            if (id.Contains("fuck") || id.Contains("shit"))
            {
                entropy = (random.Next() % 16777216); // 2**24
                a[1] = (byte)(entropy & 0xFF);
                a[3] = (byte)((entropy >> 8) & 0xFF);
                a[5] = (byte)((entropy >> 16) & 0xFF);

                id = ZBase32.Encode(a);
            }

            return id.Substring(0,4) + '-' + id.Substring(4, 4) + '-' + id.Substring(8, 4);  
        }

        public static long[] Decode(string id)
        {
            // Expects Create's hyphenated form with hyphens at characters 4 and 9, so
            // abcd-efgh-ijkl becomes abcdefghijkl.
            id = id.Substring(0, 4) + id.Substring(5, 4) + id.Substring(10, 4);
            byte[] a = ZBase32.Decode(id);

            long ticks = a[0] & 0xFF;
            ticks |= ((long)a[2] & 0xFF) << 8;
            ticks |= ((long)a[4] & 0xFF) << 16;
            ticks |= ((long)a[6] & 0xFF) << 24;

            long entropy = a[1] & 0xFF;
            entropy |= ((long)a[3] & 0xFF) << 8;
            entropy |= ((long)a[5] & 0xFF) << 16;

            return new long[] {ticks, entropy};
        }
    }
}
