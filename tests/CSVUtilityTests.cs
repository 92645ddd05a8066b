/*
 * Writes a table to a temp file and reads it back unchanged, parses a line whose quoted field
 * holds a comma, and deserializes rows into Row, where a row that fails to convert is left out.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

public class CSVUtilityTests
{
    public class Row
    {
        public string name;
        public int age;
    }

    [Fact]
    public void WrittenTableReadsBackRowForRow()
    {
        var path = Path.GetTempFileName();
        var table = new CSVUtility();
        table.AddRow("name", "age");
        table.AddRow(new List<string> { "Ada", "36" });
        table.WriteToCsv(path);

        var read = new CSVUtility();
        read.ReadFromCsv(path);
        File.Delete(path);

        Assert.Equal(table.ToString(), read.ToString());
        Assert.Equal(new[] { "Ada", "36" }, read.GetContent()[1]);
    }

    [Fact]
    public void QuotedFieldKeepsItsCommas()
    {
        // The space before d is expected to be trimmed.
        var values = new CSVUtility().ParseCSVLine("a,\"b,c\", d");

        Assert.Equal(new[] { "a", "b,c", "d" }, values);
    }

    [Fact]
    public void RowThatFailsToConvertIsDropped()
    {
        // "old" can't become an int, so Bob's row is dropped. The \r\n and the blank line must
        // yield no row either, since only Ada and Cy come back.
        var rows = new CSVUtility().DeserializeCSV<Row>("name,age\nAda,36\nBob,old\r\n\nCy,7");

        Assert.Equal(new[] { "Ada", "Cy" }, rows.ConvertAll(r => r.name));
        Assert.Equal(36, rows[0].age);
    }
}
