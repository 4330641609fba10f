using System.Collections.Generic;

namespace DataManipulator
{
    // One sheet of data: the column headers by column, and the rows by row, each row's cells by
    // column header.
    public class DataSet
    {
        public Dictionary<int, string> headers = new Dictionary<int, string>();
        public Dictionary<int, Dictionary<string, object>> data = new Dictionary<int, Dictionary<string, object>>();
    }
}
