using System.Collections.Generic;

// An asset bundle to download after start: which, from where, and whether the game waits for it.
[System.Serializable]
public class GSDownloadQueue : GSStaticData<GSDownloadQueue>
{
	public string directory;
	public string assetbundle;
	public bool required;
	public bool waitForTutorial;
	public bool wifiOnly;
	public int order;

	public static List<GSDownloadQueue> sortedDownloadQueue()
	{
		List<GSDownloadQueue> queue = data != null ? new List<GSDownloadQueue>(data.Values) : new List<GSDownloadQueue>();
		queue.Sort((x, y) => x.order.CompareTo(y.order));
		return queue;
	}
}
