using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace AppTracker.Common.Helpers
{
    /// <summary>
    /// Reads and appends comma-separated files. A field in double quotes may hold commas, line
    /// breaks (e.g. XML) and doubled quotes, which stand for one quote.
    /// </summary>
    public static class CSVFileHelper
    {
        /// <summary>
        /// Every record becomes a row of string cells. With a header the first record names the
        /// columns; columns are added for records longer than the header, and blank lines are
        /// skipped.
        /// </summary>
        public static DataTable ReadCSVFile(string fileName, bool hasHeader)
        {
            DataTable table = new DataTable();
            List<List<string>> records = ReadRecords(File.ReadAllText(fileName));
            if (hasHeader && records.Count > 0)
            {
                foreach (string header in records[0])
                    table.Columns.Add(table.Columns.Contains(header) ? header + table.Columns.Count : header);
                records.RemoveAt(0);
            }
            foreach (List<string> record in records)
            {
                while (table.Columns.Count < record.Count)
                    table.Columns.Add();
                table.Rows.Add(record.ToArray());
            }
            return table;
        }

        /// <summary>
        /// Adds one record to the file, quoting every field; the headers go first when the file
        /// is new or is overwritten.
        /// </summary>
        public static void AppendRecord(string fileName, string[] headers, string[] values, bool overwrite)
        {
            bool writeHeaders = overwrite || !File.Exists(fileName);
            using (StreamWriter writer = new StreamWriter(fileName, !overwrite))
            {
                if (writeHeaders)
                    writer.WriteLine(ToRecord(headers));
                writer.WriteLine(ToRecord(values));
            }
        }

        private static string ToRecord(string[] fields)
        {
            return string.Join(",", fields.Select(field => "\"" + (field ?? "").Replace("\"", "\"\"") + "\""));
        }

        private static List<List<string>> ReadRecords(string text)
        {
            List<List<string>> records = new List<List<string>>();
            List<string> record = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '\n';
                if (quoted)
                {
                    if (c != '"')
                        field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        field.Append(text[++i]);
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',' || c == '\n' || c == '\r')
                {
                    record.Add(field.ToString());
                    field.Clear();
                    if (c == ',')
                        continue;
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    if (record.Count > 1 || record[0] != "")
                        records.Add(record);
                    record = new List<string>();
                }
                else
                    field.Append(c);
            }
            if (quoted)
                throw new InvalidDataException("A quoted field is not closed.");
            return records;
        }
    }
}
