using System.Collections.Generic;

// Analytics's fields (the methods are in Analytics.cs): the values sent with every event.
public partial class Analytics
{
    private Dictionary<string, object> commonAttributes;
    private Dictionary<string, object> commonMetrics;
}
