// Stand-in for the maker's VeldaNix.LibCs BinConvert: bytes to upper-case hex without separators.
using System.Text;

namespace VeldaNix.LibCs
{
    public static class BinConvert
    {
        public static string ToHex(byte b)
        {
            return b.ToString("X2");
        }

        public static string ToHex(byte[] a)
        {
            if (a == null)
                return "";
            StringBuilder sb = new StringBuilder(a.Length * 2);
            foreach (byte b in a)
                sb.Append(ToHex(b));
            return sb.ToString();
        }
    }
}
