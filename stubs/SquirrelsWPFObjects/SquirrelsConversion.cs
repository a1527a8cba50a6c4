// Stand-in for the maker's SquirrelsWPFObjects library (not available): decodes the escapes of
// DNS-SD service names, "\032" (a decimal byte) or "\." (the character itself).
using System.Collections.Generic;
using System.Text;

namespace SquirrelsWPFObjects
{
    public class SquirrelsConversion
    {
        public static string ConvertSpecialChars(string name)
        {
            if (name == null)
                return null;

            var bytes = new List<byte>();
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] == '\\' && i + 3 < name.Length && char.IsDigit(name[i + 1]) && char.IsDigit(name[i + 2]) && char.IsDigit(name[i + 3]))
                {
                    bytes.Add((byte)int.Parse(name.Substring(i + 1, 3)));
                    i += 3;
                }
                else
                {
                    if (name[i] == '\\' && i + 1 < name.Length)
                        i++;
                    bytes.AddRange(Encoding.UTF8.GetBytes(name[i].ToString()));
                }
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
