using System.Collections.Generic;

// The sheets the static data (GSStaticData) is made from.
public static class GoogleSheets
{
	// Data sets spread over several sheet tabs, by data-set name, with their tab names: each tab is
	// its own asset in the data bundle and the set is loaded as the merge of them. A set not listed
	// is one tab named after the set; the data bundle of this build holds only such sets.
	public static readonly Dictionary<string, List<string>> MULTIPLE_TAB_DATASETS = new Dictionary<string, List<string>>();
}
