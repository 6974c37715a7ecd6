/*
 * Keeps a fixed set of text values as one transformed byte array and hands each out through a
 * numbered accessor that decodes its slice on first use and caches the result. The static
 * constructor allocates the cache and restores the bytes in place before any accessor can run,
 * because the runtime completes a static constructor before the first static member access. Each
 * StringAtN reads cache slot N and, while that slot is still null, calls Decode with the slot's
 * byte offset and length, which fills the slot so later calls skip decoding.
 */
using System.Text;

namespace Resources
{
    internal class StringTable
    {
        /// <summary>
        /// Once the constructor has run, this holds plain UTF-8 bytes. The slices lie back to back,
        /// each offset being the previous offset plus its length: 0+8=8, 8+4=12, 12+22=34, and so
        /// on up to 762+81=843.
        /// </summary>
        internal static byte[] encodedBytes;
        /// <summary>
        /// One slot per accessor, indexed by the number in its name; null means not yet decoded.
        /// Slots are written but never cleared, so a decoded value lasts for the life of the
        /// process.
        /// </summary>
        internal static string[] stringCache;

        /// <summary>
        /// Offset and length count bytes, not characters, so a slice that holds multi-byte UTF-8
        /// characters yields a string shorter than its length.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            string value = Encoding.UTF8.GetString(encodedBytes, offset, length);
            // Storing the value here is what lets the ?? in each accessor skip Decode on later
            // calls. If two threads miss at once, both decode the same bytes and write equal
            // strings.
            stringCache[index] = value;
            return value;
        }

        /// <summary>
        /// The index passed to Decode must equal the slot read before ??; otherwise one accessor
        /// would fill another accessor's slot. The same pairing holds for every accessor below.
        /// </summary>
        public static string StringAt0() { return stringCache[0] ?? Decode(0, 0, 8); }
        public static string StringAt1() { return stringCache[1] ?? Decode(1, 8, 4); }
        public static string StringAt2() { return stringCache[2] ?? Decode(2, 12, 22); }
        public static string StringAt3() { return stringCache[3] ?? Decode(3, 34, 33); }
        public static string StringAt4() { return stringCache[4] ?? Decode(4, 67, 2); }
        public static string StringAt5() { return stringCache[5] ?? Decode(5, 69, 16); }
        public static string StringAt6() { return stringCache[6] ?? Decode(6, 85, 45); }
        public static string StringAt7() { return stringCache[7] ?? Decode(7, 130, 53); }
        public static string StringAt8() { return stringCache[8] ?? Decode(8, 183, 40); }
        public static string StringAt9() { return stringCache[9] ?? Decode(9, 223, 5); }
        public static string StringAt10() { return stringCache[10] ?? Decode(10, 228, 3); }
        public static string StringAt11() { return stringCache[11] ?? Decode(11, 231, 58); }
        public static string StringAt12() { return stringCache[12] ?? Decode(12, 289, 45); }
        public static string StringAt13() { return stringCache[13] ?? Decode(13, 334, 42); }
        public static string StringAt14() { return stringCache[14] ?? Decode(14, 376, 3); }
        public static string StringAt15() { return stringCache[15] ?? Decode(15, 379, 6); }
        public static string StringAt16() { return stringCache[16] ?? Decode(16, 385, 8); }
        public static string StringAt17() { return stringCache[17] ?? Decode(17, 393, 7); }
        public static string StringAt18() { return stringCache[18] ?? Decode(18, 400, 1); }
        public static string StringAt19() { return stringCache[19] ?? Decode(19, 401, 38); }
        public static string StringAt20() { return stringCache[20] ?? Decode(20, 439, 22); }
        public static string StringAt21() { return stringCache[21] ?? Decode(21, 461, 9); }
        public static string StringAt22() { return stringCache[22] ?? Decode(22, 470, 68); }
        public static string StringAt23() { return stringCache[23] ?? Decode(23, 538, 2); }
        public static string StringAt24() { return stringCache[24] ?? Decode(24, 540, 1); }
        public static string StringAt25() { return stringCache[25] ?? Decode(25, 541, 4); }
        public static string StringAt26() { return stringCache[26] ?? Decode(26, 545, 38); }
        public static string StringAt27() { return stringCache[27] ?? Decode(27, 583, 7); }
        public static string StringAt28() { return stringCache[28] ?? Decode(28, 590, 5); }
        public static string StringAt29() { return stringCache[29] ?? Decode(29, 595, 3); }
        public static string StringAt30() { return stringCache[30] ?? Decode(30, 598, 3); }
        public static string StringAt31() { return stringCache[31] ?? Decode(31, 601, 115); }
        public static string StringAt32() { return stringCache[32] ?? Decode(32, 716, 5); }
        public static string StringAt33() { return stringCache[33] ?? Decode(33, 721, 4); }
        public static string StringAt34() { return stringCache[34] ?? Decode(34, 725, 6); }
        public static string StringAt35() { return stringCache[35] ?? Decode(35, 731, 12); }
        public static string StringAt36() { return stringCache[36] ?? Decode(36, 743, 14); }
        public static string StringAt37() { return stringCache[37] ?? Decode(37, 757, 5); }
        public static string StringAt38() { return stringCache[38] ?? Decode(38, 762, 81); }

        static StringTable()
        {
            // Sized 39 for accessors 0 through 38. A new accessor needs a larger array and a slice
            // appended after byte 843.
            stringCache = new string[39];
            encodedBytes = new byte[]
            {
                133, 219, 195, 218, 129, 206, 200, 201, 242, 236, 243, 245, 205, 194, 221, 209, 223, 195, 204, 132, 197, 143, 193, 155, 221, 195, 196, 216, 217, 217, 199, 136, 231, 249, 233, 249, 254, 227, 229, 238, 227, 247, 233, 238, 232, 168, 252, 168, 237, 236, 239, 180, 248, 240, 238, 240, 191, 230, 226, 253, 243, 249, 247, 250, 142, 142, 140, 166, 165, 142, 156, 157, 142, 138, 131, 128, 146, 142, 139, 139, 213, 145, 139, 150, 144, 186, 142, 143, 157, 129, 208, 158, 149, 148, 129, 135, 184, 174, 172, 233, 185, 167, 165, 161, 167, 227, 181, 177, 170, 168, 165, 161, 179, 181, 191, 249, 181, 186, 165, 253, 166, 188, 240, 162, 179, 165, 162, 176, 88, 5, 109, 81, 77, 74, 92, 89, 75, 76, 78, 1, 73, 68, 71, 80, 72, 73, 93, 93, 30, 72, 84, 84, 94, 86, 16, 68, 70, 91, 91, 84, 110, 98, 102, 110, 46, 100, 105, 116, 34, 119, 111, 33, 117, 98, 118, 115, 127, 105, 54, 57, 101, 47, 97, 50, 98, 120, 99, 62, 122, 120, 123, 126, 31, 27, 87, 6, 30, 82, 23, 93, 31, 69, 19, 4, 7, 21, 7, 13, 71, 0, 73, 4, 88, 16, 12, 9, 27, 28, 30, 2, 75, 26, 6, 28, 36, 47, 45, 49, 9, 10, 24, 8, 58, 32, 37, 49, 50, 46, 43, 43, 122, 52, 59, 58, 43, 45, 46, 56, 54, 115, 39, 57, 63, 59, 49, 117, 205, 206, 220, 221, 199, 193, 203, 141, 206, 202, 211, 213, 134, 200, 194, 133, 209, 222, 193, 202, 158, 217, 206, 210, 223, 147, 195, 212, 196, 193, 209, 199, 164, 206, 240, 234, 235, 255, 248, 228, 237, 237, 160, 238, 229, 228, 241, 247, 232, 254, 252, 185, 233, 247, 245, 241, 247, 179, 227, 244, 247, 229, 247, 253, 131, 133, 143, 201, 154, 128, 204, 158, 135, 145, 150, 132, 148, 201, 203, 149, 145, 136, 215, 149, 145, 144, 151, 136, 130, 204, 159, 129, 203, 140, 196, 136, 236, 184, 173, 168, 188, 172, 164, 240, 242, 187, 187, 240, 187, 225, 171, 181, 174, 178, 183, 183, 173, 226, 177, 175, 181, 182, 164, 185, 189, 167, 238, 250, 5, 67, 92, 93, 94, 92, 22, 2, 13, 104, 69, 88, 14, 84, 13, 5, 1, 27, 75, 76, 93, 92, 89, 78, 65, 85, 69, 93, 90, 78, 20, 84, 110, 111, 109, 109, 46, 123, 99, 45, 118, 107, 101, 33, 109, 98, 125, 37, 105, 126, 106, 111, 123, 109, 50, 61, 97, 102, 115, 114, 115, 100, 103, 115, 31, 7, 4, 16, 78, 26, 28, 9, 3, 23, 5, 5, 72, 71, 13, 2, 20, 20, 10, 28, 26, 81, 53, 9, 82, 26, 3, 81, 6, 24, 7, 6, 35, 41, 36, 44, 110, 59, 36, 44, 54, 99, 33, 47, 102, 46, 32, 32, 52, 47, 49, 58, 63, 51, 124, 54, 55, 42, 120, 34, 127, 119, 53, 57, 216, 206, 201, 205, 215, 143, 201, 213, 203, 208, 212, 129, 201, 201, 132, 209, 210, 222, 152, 202, 219, 205, 202, 216, 192, 157, 189, 187, 188, 222, 218, 211, 229, 226, 230, 239, 225, 181, 164, 178, 190, 245, 229, 243, 245, 238, 235, 235, 164, 192, 198, 163, 195, 181, 181, 167, 186, 172, 172, 242, 249, 226, 250, 225, 212, 176, 182, 211, 179, 197, 197, 155, 135, 145, 147, 136, 137, 137, 135, 138, 143, 149, 140, 137, 139, 157, 137, 148, 150, 131, 133, 147, 204, 223, 203, 201, 161, 174, 177, 128, 170, 241, 151, 147, 248, 158, 234, 232, 252, 239, 251, 249, 187, 183, 191, 182, 224, 132, 130, 231, 143, 249, 249, 235, 254, 232, 232, 190, 79, 82, 68, 76, 64, 17, 119, 115, 24, 126, 10, 8, 28, 15, 27, 25, 89, 73, 93, 88, 74, 86, 83, 83, 86, 82, 68, 84, 8, 108, 106, 15, 87, 33, 33, 51, 38, 48, 48, 104, 122, 115, 105, 115, 103, 115, 109, 106, 116, 127, 121, 109, 123, 33, 71, 67, 40, 78, 58, 56, 44, 63, 43, 41, 12, 7, 9, 14, 29, 81, 55, 51, 88, 62, 74, 72, 13, 2, 29, 44, 30, 26, 20, 30, 17, 20, 25, 4, 30, 22, 30, 18, 4, 18, 21, 1, 35, 36, 38, 45, 47, 59, 41, 40, 58, 51, 41, 51, 39, 51, 45, 42, 52, 63, 57, 45, 59, 57, 48, 60, 53, 32, 37, 56, 50, 109, 124, 106, 150, 222, 193, 205, 144, 244, 242, 151, 255, 137, 137, 155, 142, 152, 152, 198, 200, 222, 217, 205, 215, 208, 210, 217, 211, 199, 213, 143, 237, 233, 142, 232, 160, 162, 178, 161, 177, 179, 233, 245, 242, 234, 242, 224, 242, 238, 235, 235, 254, 250, 236, 252, 160, 196, 194, 167, 207, 185, 185, 171, 190, 168, 168, 243, 134, 138, 143, 154, 208, 180, 178, 215, 191, 201, 201
            };
            for (int i = 0; i < encodedBytes.Length; i++)
            {
                // Each byte is XORed with its own position and with 170, so a plain byte p at
                // position i is stored as p ^ i ^ 170. For a made-up stored value of 10 at
                // position 1, 10 ^ 1 = 11 and 11 ^ 170 = 161. The cast keeps only the low 8 bits,
                // so position 300 acts like 44.
                encodedBytes[i] = (byte)(encodedBytes[i] ^ i ^ 170);
            }
        }
    }
}
