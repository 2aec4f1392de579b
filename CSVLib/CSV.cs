/*
 * Reads CSV files as RFC 4180 describes: fields in double quotes may hold commas, line breaks and
 * doubled quotes.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CSVLib
{
    public static class CSV
    {
        /// <summary>
        /// One array per record. With hasHeader the first record is skipped.
        /// </summary>
        public static string[][] ReadFromFile(string path, bool hasHeader, string encodingName)
        {
            // The whole file is read into memory in the named encoding; Encoding.GetEncoding
            // throws when the name is unknown.
            var text = File.ReadAllText(path, Encoding.GetEncoding(encodingName));
            var records = new List<string[]>();
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;

            for (int i = 0; i < text.Length; ++i)
            {
                char c = text[i];
                if (quoted)
                {
                    // Inside quotes a doubled quote adds one quote, and a lone quote only ends
                    // quoting; later characters still join the same field. For example, "a""b"x,c
                    // gives a"bx and c.
                    if (c != '"')
                        field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        field.Append(text[++i]);
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    // CRLF counts as one break, and a lone CR or LF also ends the record. A blank
                    // line therefore yields a record holding one empty field.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        ++i;
                    fields.Add(field.ToString());
                    field.Clear();
                    records.Add(fields.ToArray());
                    fields.Clear();
                }
                else
                    field.Append(c);
            }
            // Keeps a last record with no final line break. After a final break both are empty, so
            // no extra record is added, while a trailing comma still adds an empty field.
            if (field.Length > 0 || fields.Count > 0)
            {
                fields.Add(field.ToString());
                records.Add(fields.ToArray());
            }

            if (hasHeader && records.Count > 0)
                records.RemoveAt(0);
            return records.ToArray();
        }
    }
}
