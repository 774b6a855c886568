using System.Collections.Generic;
using System.IO;

namespace Util
{
    public static class FileReader
    {
        // Reads every line of a file that another program may still hold open for writing.
        public static IEnumerable<string> ReadAllLinesWithReadOnly(string path)
        {
            var lines = new List<string>();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }

            return lines;
        }
    }
}
