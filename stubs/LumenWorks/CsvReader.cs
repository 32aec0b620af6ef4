// Stand-in for LumenWorks' CsvReader (LumenWorks.Framework.IO.Csv; the library cannot be had here): the parsing is handed on to CsvHelper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>Which values have the white space around them removed.</summary>
    [Flags]
    public enum ValueTrimmingOptions
    {
        None = 0,
        /// <summary>Unquoted values, and quoted values inside their quotes.</summary>
        All = 3
    }

    /// <summary>
    /// Reads delimited text record by record; enumerating it gives each data record as its fields. With
    /// <c>hasHeaders</c> the first record is the header and is not among them. The quote, the escape that
    /// stands before a quote inside a quoted value, the comment character (<c>'\0'</c>: none) and the
    /// trimming are passed on to CsvHelper's parser; blank lines are skipped.
    /// </summary>
    public class CsvReader : IEnumerable<string[]>, IDisposable
    {
        readonly CsvParser parser;
        readonly bool hasHeaders;
        bool started;
        bool disposed;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter, char quote, char escape, char comment, ValueTrimmingOptions trimmingOptions)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            this.hasHeaders = hasHeaders;
            var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = delimiter.ToString(),
                Quote = quote,
                Escape = escape,
                Mode = CsvMode.RFC4180,
                HasHeaderRecord = hasHeaders,
                AllowComments = comment != '\0',
                Comment = comment == '\0' ? '#' : comment,
                IgnoreBlankLines = true,
                TrimOptions = trimmingOptions == ValueTrimmingOptions.All ? TrimOptions.Trim | TrimOptions.InsideQuotes : TrimOptions.None,
                BadDataFound = null,
            };
            parser = new CsvParser(reader, configuration, false);
        }

        /// <summary>Reads the next data record; false at the end of the text.</summary>
        bool ReadNextRecord(out string[] record)
        {
            if (disposed) throw new ObjectDisposedException(nameof(CsvReader));
            if (!started)
            {
                started = true;
                if (hasHeaders)
                {
                    if (!parser.Read()) { record = null; return false; }
                }
            }
            if (!parser.Read()) { record = null; return false; }
            record = parser.Record;
            return true;
        }

        public IEnumerator<string[]> GetEnumerator()
        {
            while (ReadNextRecord(out string[] record)) yield return record;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            parser.Dispose();
        }
    }
}
