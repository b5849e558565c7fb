using System.Text;

namespace PELRAVEL.EL.AgentRegistration.Cli.Tools
{
    public abstract class StringHelper
    {
        /// <summary>
        /// Splits str into chunks of s characters joined by c, e.g. ("ABCDEF", 2, ':') gives
        /// "AB:CD:EF"; s of zero returns str unchanged.
        /// </summary>
        public static string AddCharSeparator(string str, byte s, char c)
        {
            if ((s == 0)) return str;
            StringBuilder sb = new();
            for (int i = 0; i < str.Length; i += s)
            {
                if (((i + s) < str.Length))
                {
                    sb.Append(str.Substring(i, s));
                }
                else
                {
                    sb.Append(str.Substring(i));
                }

                sb.Append(c);
            }

            // Removes the separator appended after the last chunk.
            return sb.ToString().TrimEnd(c);
        }
    }
}
