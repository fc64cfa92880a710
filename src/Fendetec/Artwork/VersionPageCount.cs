using System.Text;
using System.Text.RegularExpressions;

namespace Fendetec.Artwork
{
    /// <summary>
    /// The number of pages of a stored version: the page objects of a PDF, 1 for any other content, 0 for none.
    /// </summary>
    public class VersionPageCount
    {
        public int pageCount(byte[] content)
        {
            if (content == null || content.Length == 0)
            {
                return 0;
            }
            string str_text = Encoding.ASCII.GetString(content);
            if (!str_text.StartsWith("%PDF"))
            {
                return 1;
            }
            int int_pages = Regex.Matches(str_text, @"/Type\s*/Page(?![a-zA-Z])").Count;
            return int_pages > 0 ? int_pages : 1;
        }
    }
}
