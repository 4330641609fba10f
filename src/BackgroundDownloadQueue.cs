/*
 * Downloads asset bundles one at a time in the background, in the order given by
 * GSDownloadQueue.sortedDownloadQueue(), skipping bundles already cached. Init builds the pending
 * list and must run before Update does anything. Each frame Update polls the active request, and
 * about once per second of real time it runs DownloadNew to start the next bundle. A new download
 * starts only when no other request is active, nothing is loading, and nothing is downloading in
 * the "characters" manager. Entries marked wifiOnly wait for a local-area connection, and a
 * running one is dropped when wifi is lost.
 */
using System.Collections;
using System.Collections.Generic;
using BansheeGz.BGDatabase;
using UnityEngine;
using Newtonsoft.Json;
using AssetBundles;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public partial class BackgroundDownloadQueue : Singleton<BackgroundDownloadQueue> {

    /// <summary>
    /// With 1.0, Update tries to start a new download at most once per real-time second.
    /// </summary>
    public BackgroundDownloadQueue () {
        updateFrequency = 1.0f;
    }

    public void Init () {
        List<GSDownloadQueue> data = GSDownloadQueue.sortedDownloadQueue();
        toDownload = new List<GSDownloadQueue>();
        foreach (GSDownloadQueue i in data) {
            AssetBundleManager instance = AssetBundleManager.getInstance(i.directory);
            // Entries with no manager for their directory, or whose bundle is already cached, are
            // never queued.
            if (instance != null && !instance.IsAssetBundleCached(i.assetbundle)) {
                toDownload.Add(i);
            }
        }
        Debug.Log("<color=purple>BackgroundDownloadQueue</color>: " + toDownload.Count + " downloads queued.");
        CheckWifi();
        initialized = true;
    }

    /// <summary>
    /// Hands the active request and its send operation to the caller and clears currentDownload, so
    /// this queue neither polls nor disposes that request afterwards.
    /// </summary>
    public UnityWebRequest TakeOverWWW (out AsyncOperation sendOperation) {
        UnityWebRequest tmp = currentDownload;
        sendOperation = this.sendOperation;
        currentDownload = null;
        return tmp;
    }

    void CheckWifi () {
        bool isNowOnWifi = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
        // Logs only when reachability changes.
        if (isNowOnWifi == isOnWifi) {
            return;
        }
        isOnWifi = isNowOnWifi;
        if (isOnWifi) {
            Debug.Log("<color=purple>BackgroundDownloadQueue</color>: Wifi detected.  Wifi-only background downloads enabled.");
        } else {
            Debug.Log("<color=purple>BackgroundDownloadQueue</color>: Wifi lost.  Wifi-only background downloads disabled.");
        }
    }

    void Start () {
    }

    bool nothingElseHappening () {
        // Only the "characters" category is checked, and the global loading check runs inside the
        // loop.
        foreach (string category in new List<string>() { "characters" }) {
            AssetBundleManager abm = AssetBundleManager.getInstance(category);
            if (abm.m_DownloadingBundles.Count > 0) {
                return false;
            }
            if (abm.m_InProgressOperations.Count > 0) {
                return false;
            }
            if (LoadingManager.Instance.IsLoading()) {
                return false;
            }
        }
        return true;
    }

    void CheckCurrentDownload () {
        if (currentDownload != null) {
            if (currentDownload.isDone) {
                if (currentDownload.error != null) {
                    Debug.LogError("<color=purple>BackgroundDownloadQueue</color>: error while background downloanding " + currentDownloadEntry.directory + " - " + currentDownloadEntry.assetbundle + ":\n" + currentDownload.error);
                } else {
                    Debug.Log("<color=purple>BackgroundDownloadQueue</color>: successfully downloaded " + currentDownloadEntry.directory + " - " + currentDownloadEntry.assetbundle);
                    currentDownload.Dispose();
                }
                currentDownload = null;
            } else if (currentDownloadEntry != null && currentDownloadEntry.wifiOnly) {
                CheckWifi();
                if (!isOnWifi) {
                    currentDownload.Dispose();
                    currentDownload = null;
                }
            }
        }
    }

    IEnumerator DownloadNew () {
        if (currentDownload == null && nothingElseHappening()) {
            if (toDownload.Count > 0) {
                CheckWifi();
                currentDownloadEntry = null;
                // Picks the first eligible entry in sorted order. With wifi off, [wifiOnly A, B]
                // yields B, and A stays queued.
                foreach (GSDownloadQueue i in toDownload) {
                    if (!i.wifiOnly || isOnWifi) {
                        currentDownloadEntry = i;
                        break;
                    }
                }
                if (currentDownloadEntry == null) {
                    yield break;
                }
                // The entry is removed before the cache check, so a bundle cached in the meantime
                // is dropped without a download.
                toDownload.Remove(currentDownloadEntry);
                if (AssetBundleManager.getInstance(currentDownloadEntry.directory).IsAssetBundleCached(currentDownloadEntry.assetbundle)) {
                    yield break;
                }
                AsyncOperation sendOperation;
                currentDownload = AssetBundleManager.getInstance(currentDownloadEntry.directory).WWWForAssetBundle(currentDownloadEntry.assetbundle, out sendOperation);
                if (currentDownload != null) {
                    Debug.Log("<color=purple>BackgroundDownloadQueue</color>: starting download: " + currentDownloadEntry.directory + " - " + currentDownloadEntry.assetbundle + " url: " + currentDownload.url);

                    // Keeps the manager's own send operation if one was returned. Otherwise it
                    // sends the request here so the operation is always stored for TakeOverWWW.
                    if (sendOperation != null) {
                        this.sendOperation = sendOperation;
                    } else {
                        this.sendOperation = currentDownload.Send();
                    }
                }
            } else {
                Debug.Log("<color=purple>BackgroundDownloadQueue</color>: All downloads complete.");
                // Once allDone is set, Update returns at once from then on, even if the queue
                // changes later.
                allDone = true;
            }
        }
    }

    void Update () {
        if (allDone) {
            return;
        }
        if (!initialized) {
            return;
        }
        CheckCurrentDownload();
        // nextUpdate is measured in realtimeSinceStartup, so throttling ignores timeScale.
        if (Time.realtimeSinceStartup > nextUpdate) {
            nextUpdate = Time.realtimeSinceStartup + updateFrequency;
            StartCoroutine(DownloadNew());
        }
    }
}
