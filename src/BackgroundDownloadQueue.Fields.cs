using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

// The bundles still to fetch in the background, the one being fetched with its request, whether the
// device is on wifi, and when the queue is looked at next.
public partial class BackgroundDownloadQueue
{
    private List<GSDownloadQueue> toDownload;
    public GSDownloadQueue currentDownloadEntry;
    public UnityWebRequest currentDownload;
    private AsyncOperation sendOperation;
    private bool isOnWifi;
    private bool initialized;
    private bool allDone;
    private float updateFrequency;
    private float nextUpdate;
}
