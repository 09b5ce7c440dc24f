using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace FuelLibrary
{
    public class ExcelReader
    {
        private static readonly XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

        /// <summary>
        /// Reads the first sheet of an .xlsx (a zip of XML parts): each row after the header row gives the state
        /// from column A and the state capital from column B.
        /// </summary>
        public List<BharatPrices> StartReadFile(Stream stream)
        {
            // A stream that cannot seek is copied into memory by ZipArchive.
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                List<string> strings = new List<string>();
                ZipArchiveEntry shared = zip.GetEntry("xl/sharedStrings.xml");
                if (shared != null)
                {
                    strings = Load(shared).Root.Elements(main + "si").Select(si => string.Concat(si.Descendants(main + "t").Select(t => t.Value))).ToList();
                }
                return Load(zip.GetEntry("xl/worksheets/sheet1.xml")).Descendants(main + "row").Skip(1)
                    .Select(row => new BharatPrices { state = Cell(row, "A", strings), state_capital = Cell(row, "B", strings) })
                    .ToList();
            }
        }

        private static XDocument Load(ZipArchiveEntry entry)
        {
            using (Stream part = entry.Open())
            {
                return XDocument.Load(part);
            }
        }

        /// <summary>
        /// The value of the row's cell in the column; a text cell (t="s") holds an index into the shared strings.
        /// </summary>
        private static string Cell(XElement row, string column, List<string> strings)
        {
            XElement cell = row.Elements(main + "c").FirstOrDefault(c => new string(((string)c.Attribute("r")).TakeWhile(char.IsLetter).ToArray()) == column);
            string value = (string)cell?.Element(main + "v");
            if (value != null && (string)cell.Attribute("t") == "s")
            {
                return strings[int.Parse(value)];
            }
            return value;
        }
    }
}
