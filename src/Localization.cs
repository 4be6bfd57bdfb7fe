/*
 * Loads a CSV of translated texts and answers lookups in one chosen language. LoadCSV decodes the
 * bytes as UTF-8, drops a leading byte-order mark and splits them into rows with ParseCSV; the
 * first row's columns after the key become the language list, and each later row maps its key to
 * its texts in the same column order. The selected index starts at -1, so Get returns keys
 * unchanged until SelectLanguage finds a known language.
 */
using System.Collections.Generic;
using System.Text;

namespace Jalledex
{
    /// <summary>
    /// Texts from a CSV whose first row names the languages ("KEY,simplified-chinese,...") and whose
    /// later rows are "key,text,...". Quoted fields may hold commas, line breaks and doubled quotes.
    /// </summary>
    public class Localization
    {
        List<string> languages = new List<string>();
        Dictionary<string, List<string>> texts = new Dictionary<string, List<string>>();
        int selected = -1;

        public void LoadCSV(byte[] bytes)
        {
            if (bytes == null)
            {
                Debugger.Error("Localization: no CSV to load");
                return;
            }
            List<List<string>> rows = ParseCSV(Util.BytesToString(bytes).TrimStart('\uFEFF'));
            for (int i = 0; i < rows.Count; i++)
            {
                List<string> row = rows[i];
                // Column 0 is the key and texts match languages by position: under
                // "KEY,simplified-chinese,english", the row "OK,A,B" maps OK to [A, B], so english
                // reads B. ParseCSV gives every row at least one field, so the range is never
                // negative.
                List<string> columns = row.GetRange(1, row.Count - 1);
                if (i == 0)
                {
                    languages = columns;
                }
                else if (row[0].Length > 0)
                {
                    // Rows with an empty key, such as blank lines, are skipped, and a repeated key
                    // keeps its last row.
                    texts[row[0]] = columns;
                }
            }
        }

        public void SelectLanguage(string name)
        {
            // An unknown name sets the index to -1, which turns off translation until a known
            // language is selected.
            selected = languages.IndexOf(name);
            if (selected < 0)
            {
                Debugger.Error("Localization: no language {0}", name);
            }
        }

        /// <summary>
        /// The text in the selected language, or the key itself when either is missing.
        /// </summary>
        public string Get(string key)
        {
            List<string> row;
            // A row shorter than the header also gives the key back: "OK,A" with english selected
            // (index 1) returns OK.
            if (selected >= 0 && texts.TryGetValue(key, out row) && selected < row.Count)
            {
                return row[selected];
            }
            return key;
        }

        /// <summary>
        /// One pass over the text: inside quotes every character but a quote is kept, a doubled
        /// quote adds one quote and a single quote ends quoting; outside quotes a comma ends a
        /// field, a line feed ends a field and a row, and carriage returns are dropped.
        /// </summary>
        static List<List<string>> ParseCSV(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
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
                else if (c == ',' || c == '\n')
                {
                    row.Add(field.ToString());
                    field.Length = 0;
                    if (c == '\n')
                    {
                        rows.Add(row);
                        row = new List<string>();
                    }
                }
                else if (c != '\r')
                    field.Append(c);
            }
            // Keeps the last row when the text does not end with a line feed; after a final line
            // feed both field and row are empty, so no empty row is added.
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
