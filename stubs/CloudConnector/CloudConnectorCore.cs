// Stand-in for the Google Sheets connector and its web app: the spreadsheet's tables are kept in
// the work folder's CloudConnector/spreadsheet.json as a list of {"name", "rows"}.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

public static class CloudConnectorCore
{
    public enum QueryType
    {
        getAllTables
    }

    public static UnityEvent<QueryType, List<string>, List<string>> processedResponseCallback = new UnityEvent<QueryType, List<string>, List<string>>();

    /// Answers with the tables' names, in order, and each table's rows as JSON array text.
    public static void GetAllTables(bool fromserver)
    {
        string file = Path.Combine(Stubs.WorkFolder.Sub("CloudConnector"), "spreadsheet.json");
        List<string> names = new List<string>();
        List<string> rows = new List<string>();
        foreach (JToken table in JArray.Parse(File.ReadAllText(file)))
        {
            names.Add((string)table["name"]);
            rows.Add(table["rows"].ToString(Formatting.None));
        }
        processedResponseCallback.Invoke(QueryType.getAllTables, names, rows);
    }
}
