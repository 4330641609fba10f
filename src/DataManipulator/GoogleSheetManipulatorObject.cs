using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DataManipulator
{
    public partial class GoogleSheetManipulatorObject : MonoBehaviour, ISerializationCallbackReceiver
    {
        public static string EmptyCategory = "Default";
        public static char[] CategorySeparators = "/\\".ToCharArray();

        //On Unity deserialization, the Dictionary version is reconstructed from the Serialized Data
        public void OnAfterDeserialize()
        {
            if (sets != null)
            {
                dataDict.Clear();
                for (int i = 0; i < sets.sheets.Count; i++)
                {
                    // Add throws if a title is already present in dataDict, so titles must be
                    // unique.
                    dataDict.Add(sets.sheets[i].title, sets.sheets[i]);
                }
            }
        }

        //On Unity serialization, the serializable version of the data set is generated from
        //the Dictionary version
        public void OnBeforeSerialize()
        {
            sets.sheets = new List<GoogleSheetsSpreadsheetData>();
            foreach (KeyValuePair<string, GoogleSheetsSpreadsheetData> pair in dataDict)
            {
                // The key is written back as the title so deserialization rebuilds the same
                // dictionary keys.
                pair.Value.title = pair.Key;
                sets.sheets.Add(pair.Value);
            }
        }

        /// <summary>
        /// sheetName must be a key of dataDict, otherwise the indexer throws KeyNotFoundException.
        /// </summary>
        public WWW Export_Google_CreateWWWcall(string sheetKey, string sheetName, SpreadsheetUpdateMode UpdateMode = SpreadsheetUpdateMode.Replace)
        {
            //Create the proper CSV format with any combination of tab names and data of this GOcategory
            string data = Export_Google_CreateData(dataDict[sheetName].tabNames);
            
            //creating the WWWForm instance that would be used to interact with the web service
            WWWForm form = new WWWForm();
            
            //here we are adding the various form fields that the web service is expecting
            form.AddField("key", sheetKey);
            form.AddField("action", "ExportedDataSheet");
            form.AddField("data", data);
            Debug.Log("CSV:\n" + data);
            form.AddField("updateMode", UpdateMode.ToString());
            

            //and once the form is constructed create the required WWW object as a POST message
            WWW www = new WWW(DMDATA_MANIPULATOR_WEBSERVICE_URL, form);
            // The caller must yield on or poll the returned WWW to get the service's response.
            return www;
        }

        //Takes the given tab names and creates CSV output in the exact format that Google expects
        private string Export_Google_CreateData(List<string> TabNames)
        {
            StringBuilder sb = new StringBuilder();

            bool firstSheet = true;
            foreach(string TabName in TabNames)
            {
                //Split each sheet with the DMDATA delimiter
                if (firstSheet)
                {
                    firstSheet = false;
                }
                else
                {
                    // The separator goes only between tabs, e.g. tabs A and B give
                    // "A<DMData>csvA<DMData>B<DMData>csvB"; the receiving side splits on it, so
                    // the order of name and data matters.
                    sb.Append("<DMData>");
                }

                // Throws if the tab has no CSV file at the path GenerateCSV writes.
                string DataString = GetFileAsString(TabName);
                
                //Add the CSV with the tab name at the start
                sb.Append(TabName);
                sb.Append("<DMData>");
                sb.Append(DataString);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns a one-element list holding EmptyCategory.
        /// </summary>
        public List<string> GetCategories(bool OnlyMainCategory = false, List<string> Categories = null)
        {
            List<string> outList = new List<string>();
            outList.Add(GoogleSheetManipulatorObject.EmptyCategory);
            return outList;
             
        }
        
        //Class functions
        public static void GenerateCSV(string dataSetName, DataSet dataSet)
        {
            var sb = new System.Text.StringBuilder();

            //Columns
            sb.Append(String.Join(", ", dataSet.headers.Values.ToArray()));
            // Each row is prefixed with the row marker; a null row becomes one empty field and
            // null cells become empty strings.
            foreach (var a in dataSet.data.Values)
                sb.Append(
                    "[*DMDataManipulator*]" +
                    (
                        String.Join(
                            ", ", 
                            (a == null ? new string[] { String.Empty } : a.Select(x => x.Value == null ? String.Empty : x.Value.ToString()).ToArray())
                        )
                    )
                );

            // The path is relative to the working directory and must match GetFileAsString, which
            // reads these files back for export.
            File.WriteAllText("Assets/ExternalData/bindata/Google Sheets/csv/" + dataSetName + ".csv", sb.ToString());
        }

        
        private static string GetFileAsString(string dataSetName)
        {
            return File.ReadAllText("Assets/ExternalData/bindata/Google Sheets/csv/" + dataSetName + ".csv");
        }
    }
}
