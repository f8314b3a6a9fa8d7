// Stand-in for Unity's Hash128 (UnityEngine): a real 128-bit value parsed from and printed as 32 hex digits.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        uint u32_0, u32_1, u32_2, u32_3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            this.u32_0 = u32_0;
            this.u32_1 = u32_1;
            this.u32_2 = u32_2;
            this.u32_3 = u32_3;
        }

        public bool isValid { get { return (u32_0 | u32_1 | u32_2 | u32_3) != 0; } }

        public static Hash128 Parse(string hashString)
        {
            string hex = (hashString ?? "").Trim();
            hex = hex.Length >= 32 ? hex.Substring(0, 32) : hex.PadRight(32, '0');
            var parts = new uint[4];
            for (int i = 0; i < 4; i++)
                if (!uint.TryParse(hex.Substring(i * 8, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parts[i]))
                    return default(Hash128);
            return new Hash128(parts[0], parts[1], parts[2], parts[3]);
        }

        public override string ToString() { return u32_0.ToString("x8") + u32_1.ToString("x8") + u32_2.ToString("x8") + u32_3.ToString("x8"); }
        public bool Equals(Hash128 other) { return u32_0 == other.u32_0 && u32_1 == other.u32_1 && u32_2 == other.u32_2 && u32_3 == other.u32_3; }
        public override bool Equals(object obj) { return obj is Hash128 h && Equals(h); }
        public override int GetHashCode() { return HashCode.Combine(u32_0, u32_1, u32_2, u32_3); }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
    }
}
