/*
 * Stand-in for the Windows IFilter reader, which extracts the text of any file type through the
 * filters installed on Windows. This one reads the file as plain text.
 */
using System.IO;

namespace EPocalipse.IFilter
{
    public class FilterReader : StreamReader
    {
        public FilterReader(string fileName) : base(fileName)
        {
        }
    }
}
