namespace DataManipulator
{
    // How the sheet web service applies exported data to a sheet (sent by name).
    public enum SpreadsheetUpdateMode
    {
        Replace
    }
}
