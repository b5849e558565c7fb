using System.Text;

namespace PELRAVEL.EL.AgentRegistration.Cli.Tools
{
    public abstract class StringHelper
    {
        /// <summary>
        /// Splits str into chunks of chunkLength characters joined by separator, e.g. ("ABCDEF", 2,
        /// ':') gives "AB:CD:EF"; a chunkLength of zero returns str unchanged.
        /// </summary>
        public static string AddCharSeparator(string str, byte chunkLength, char separator)
        {
            if (chunkLength == 0) return str;
            StringBuilder sb = new();
            for (int i = 0; i < str.Length; i += chunkLength)
            {
                if (i + chunkLength < str.Length)
                {
                    sb.Append(str.Substring(i, chunkLength));
                }
                else
                {
                    sb.Append(str.Substring(i));
                }

                sb.Append(separator);
            }

            // Removes the separator appended after the last chunk.
            return sb.ToString().TrimEnd(separator);
        }
    }
}
