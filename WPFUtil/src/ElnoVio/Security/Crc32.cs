/*
 * Computes a reflected CRC-32 over the characters of a string, with polynomial 0xEDB88320 and a
 * 256-entry lookup table that the constructor builds once.
 */
using System.Security.Cryptography;

namespace ElnoVio.Security {
    public class Crc32 {
        uint[] table;

        /// <summary>
        /// Starts at all ones and returns the inverted register. Each step XORs the low byte of crc
        /// with the character, and the cast to byte keeps only the character's low 8 bits.
        /// </summary>
        public uint ComputeChecksum(string bytes) {
            uint crc = 0xffffffff;
            for (int i = 0; i < bytes.Length; ++i) {
                byte index = (byte)(((crc) & 0xff) ^bytes[i]);
                crc = (crc >> 8) ^ table[index];
            }
            return ~crc;
        }

        public Crc32() {
            uint poly = 0xedb88320;
            table = new uint[256];
            uint temp = 0;
            for (uint i = 0; i < table.Length; ++i) {
                temp = i;
                // Runs the byte value through eight reflected shift-and-XOR steps, so entry i
                // holds the CRC of byte i alone.
                for (int j = 8; j > 0; --j) {
                    if ((temp & 1) == 1) {
                        temp = (uint)((temp >> 1) ^poly);
                    }
                    else {
                        temp >>= 1;
                    }
                }
                table[i] = temp;
            }
        }
    }
}
