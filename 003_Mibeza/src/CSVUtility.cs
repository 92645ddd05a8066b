/*
 * Keeps CSV data as a list of rows, each a list of strings, and writes, reads, prints and clears
 * it. A separate path turns CSV text into typed objects. DeserializeCSV splits the text into lines
 * and parses each line with ParseCSVLine. CreateObjectFromCSV maps each row onto the header names,
 * builds JSON from that map and lets Newtonsoft deserialize it into T.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using UnityEngine;
using System;
using Newtonsoft.Json;

public class CSVUtility
{
    private List<List<string>> content = new List<List<string>>();

    public void AddRow(params string[] columns)
    {
        content.Add(new List<string>(columns));
    }

    public void AddRow(List<string> columns)
    {
        content.Add(columns);
    }

    /// <summary>
    /// Rows are joined with plain commas and no quoting, so a value that contains a comma becomes
    /// extra columns when the file is read back.
    /// </summary>
    public void WriteToCsv(string path)
    {
        StringBuilder csv = new StringBuilder();
        foreach (List<string> row in content)
        {
            csv.AppendLine(string.Join(",", row));
        }

        File.WriteAllText(path, csv.ToString());
    }

    /// <summary>
    /// Appends to any rows already held rather than replacing them, so call ClearContent first to
    /// load a fresh file. A missing file is logged and leaves the content unchanged.
    /// </summary>
    public void ReadFromCsv(string path)
    {
        if (!File.Exists(path))
        {
            Debug.LogError("File not found at " + path);
            return;
        }

        var allLines = File.ReadAllLines(path);
        foreach (var line in allLines)
        {
            var row = new List<string>(line.Split(','));
            content.Add(row);
        }
    }

    public void ClearContent()
    {
        content.Clear();
    }
    
    public List<List<string>> GetContent()
    {
        return content;
    }
    
    public override string ToString()
    {
        var csv = new StringBuilder();
        foreach (var row in content)
        {
            csv.AppendLine(string.Join(",", row));
        }
        return csv.ToString();
    }
    
    /// <summary>
    /// A quote character toggles quoted mode and is dropped, and commas inside quotes stay in the
    /// value. For example a, "b,c" gives ["a", "b,c"]. Each value is trimmed, which also strips a
    /// trailing '\r'. An empty line gives one empty string.
    /// </summary>
    public string[] ParseCSVLine(string line)
    {
        List<string> values = new List<string>();
        bool inQuotes = false;
        StringBuilder currentValue = new StringBuilder();

        for (int i = 0; i < line.Length; i++)
        {
            char ch = line[i];

            if (ch == '"')
            {
                inQuotes = !inQuotes;
            }
            else if (ch == ',' && !inQuotes)
            {
                values.Add(currentValue.ToString().Trim());
                currentValue.Clear();
            }
            else
            {
                currentValue.Append(ch);
            }
        }

        values.Add(currentValue.ToString().Trim());

        return values.ToArray();
    }
    
    /// <summary>
    /// The first line holds the headers, so text with fewer than two lines gives an empty list.
    /// Blank lines are skipped.
    /// </summary>
    public List<T> DeserializeCSV<T>(string csvData)
    {
        string[] lines = csvData.Split('\n');

        if (lines.Length < 2)
        {
            return new List<T>();
        }

        // Parse the headers
        string[] headers = ParseCSVLine(lines[0]);

        List<T> objects = new List<T>();

        for (var i = 1; i < lines.Length; i++)
        {
            var line = lines[i];
            if (!string.IsNullOrWhiteSpace(line))
            {
                string[] values = ParseCSVLine(line);
                T obj = CreateObjectFromCSV<T>(headers, values);

                if (obj != null)
                {
                    objects.Add(obj);
                }
            }
        }
        
        // Also drops rows that failed to deserialize, because those come back as default. For a
        // value type, a row that equals default is dropped as well.
        objects.RemoveAll(item => item == null || item.Equals(default(T)));

        return objects;
    }

    /// <summary>
    /// Values are paired with headers up to the shorter of the two arrays, and a repeated header
    /// keeps its last value. Every value goes into the JSON as a string, so Newtonsoft must convert
    /// it to the target member's type. A failure is logged and returns default.
    /// </summary>
    private T CreateObjectFromCSV<T>(string[] headers, string[] values)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        for (int i = 0; i < headers.Length && i < values.Length; i++)
        {
            dict[headers[i]] = values[i];
        }

        string json = JsonConvert.SerializeObject(dict);

        try
        {
            // Deserialize the JSON string to an object of the specified type
            return JsonConvert.DeserializeObject<T>(json);
        }
        catch (Exception)
        {
            Debug.LogError("Failed to deserialize CSV data: " + json + " for type " + typeof(T).Name);
            return default;
        }
    }

}
