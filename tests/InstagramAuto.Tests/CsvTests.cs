/*
 * Writes a header and two rows of values, each escaped by Utilities.ToCsvValue, to a UTF-8 temp
 * file. It reads them back with CSV.ReadFromFile, expecting the header dropped and commas, quotes
 * and CRLF line breaks intact.
 */
using System.IO;
using System.Text;
using CSVLib;
using ULib;
using Xunit;

namespace InstagramAuto.Tests
{
    public class CsvTests
    {
        [Fact]
        public void ExportedValuesReadBackWithHeaderSkipped()
        {
            var path = Path.GetTempFileName();
            var values = new[] { "a,b", "say \"hi\"", "line1\r\nline2", "plain" };
            File.WriteAllLines(path, new[] { "テキスト,メディア",
                Utilities.ToCsvValue(values[0]) + "," + Utilities.ToCsvValue(values[1]),
                Utilities.ToCsvValue(values[2]) + "," + Utilities.ToCsvValue(values[3]) }, Encoding.UTF8);

            var rows = CSV.ReadFromFile(path, true, "UTF-8");

            Assert.Equal(2, rows.Length);
            Assert.Equal(new[] { values[0], values[1] }, rows[0]);
            Assert.Equal(new[] { values[2], values[3] }, rows[1]);
            // A null value escapes to an empty string.
            Assert.Equal("", Utilities.ToCsvValue(null));
        }
    }
}
