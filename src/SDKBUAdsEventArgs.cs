/*
 * Event data holding an ad unit id and an optional extra message; each constructor sets only the
 * values passed to it.
 */
using System;

/// <summary>
/// Class BUAds event arguments.
/// </summary>
public class SDKBUAdsEventArgs : EventArgs
{
    public string adUnitId { get; set; }
    public string extraMessage { get; set; }

    /// <summary>
    /// Both properties stay null until assigned through their public setters.
    /// </summary>
    public SDKBUAdsEventArgs()
    {
    }

    public SDKBUAdsEventArgs(string adUnitId)
    {
        this.adUnitId = adUnitId;
    }

    public SDKBUAdsEventArgs(string adUnitId, string extraMessage)
    {
        this.adUnitId = adUnitId;
        this.extraMessage = extraMessage;
    }
}
