/*
 * Sends analytics events to Amazon Mobile Analytics and also batches them as JSON records for a
 * Kinesis Firehose delivery stream. Awake creates both clients and starts a coroutine that flushes
 * the pending batch every three seconds. sendEvent flattens common data, data and metrics into one
 * dictionary, queues it with add and records a CustomEvent. sendData hands the batch to
 * PutRecordBatchAsync and swaps in a new request; pause, quit and disable also flush. A session ID
 * and a client ID kept in PlayerPrefs are attached to every event.
 */
using System;
using UnityEngine;

using Core;
using System.Collections.Generic;
using System.Collections;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.Util;
using Amazon.MobileAnalytics;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Amazon.KinesisFirehose.Model;
using Amazon.Runtime;
using Amazon.KinesisFirehose;
using System.Text;
using System.IO;

public partial class Analytics_AWS : Singleton<Analytics_AWS>
{
	IMobileAnalyticsManager analyticsManager; // The analytics client
	public Analytics_AWS()
	{
        session_start_timestamp = string.Empty;
    }

	private void Awake()
	{
		// Add the Mobile Analytics Unity Initializer to this game object
		Amazon.UnityInitializer.AttachToGameObject(this.gameObject);

		// Use UnityWebRequest as the HttpClient
		AWSConfigs.HttpClient = Amazon.AWSConfigs.HttpClientOption.UnityWebRequest;

		// Initialize the Mobile Analytics client
		analyticsManager = MobileAnalyticsManager.GetOrCreateInstance(
			"YOUR_MOBILE_ANALYTICS_APP_ID", // Amazon Mobile Analytics App ID
			new CognitoAWSCredentials("YOUR_COGNITO_IDENTITY_POOL_ID", RegionEndpoint.USEast1), // Cognito Identity Pool ID
			RegionEndpoint.USEast1 // Region of the Pool
		);

        CognitoAWSCredentials cc = new CognitoAWSCredentials("YOUR_FIREHOSE_COGNITO_IDENTITY_POOL_ID", RegionEndpoint.USEast1);

        c = new AmazonKinesisFirehoseClient(cc, Amazon.RegionEndpoint.GetBySystemName("us-east-1"));

        // The flush loop runs for the life of this component; nothing is sent before its first
        // three-second wait unless a lifecycle callback calls sendData.
        StartCoroutine(process());
    }

    private void AnalyticsManager_MobileAnalyticsErrorEvent(object sender, MobileAnalyticsErrorEventArgs e)
	{
		// Something went wrong with the Analytics Unity wrapper
		Debug.LogError("Amazon analytics error: " + e.ErrorMessage + "\nClass: " + e.ClassName + "\nException: " + e.Exception?.ToString() + "\nUndelivered Events: " + e.UndeliveredEvents?.Aggregate(string.Empty, (s, ue) => s + "\n" + ue.MarshallToJson()));
	}

    private void set_client_and_session_id(Dictionary<string, object> data)
    {
        // Session ID and start time are created on the first event and kept for the life of this
        // instance.
        if(session_id == null)
        {
            session_start_timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            session_id = Guid.NewGuid().ToString();
        }

        if(client_id == null)
        {
            // A stored ID is reused if present; otherwise a fresh GUID becomes the default and is
            // written back, so it stays the same across launches.
            client_id = PlayerPrefs.GetString("aws_client_id", Guid.NewGuid().ToString());
            PlayerPrefs.SetString("aws_client_id", client_id);
        }

        // These go into the caller's data dictionary, so the data loop in sendEvent copies them
        // into the record under plain and a_ keys.
        data["client_id"] = client_id;
        data["session_id"] = session_id;
    }

    void sendData()
    {
        // An empty or missing batch is skipped so no empty request is sent.
        if (req == null || req.Records.Count <= 0) return;
        req.DeliveryStreamName = "darkmoonfirehose";

        c.PutRecordBatchAsync(req,
        (responseObject) =>
        {
            // Clear the req
            responseObject.Request.Records.Clear();

            if (responseObject.Exception == null)
            {
                Debug.Log("aws success");
            }
            else
            {
                Debug.Log("aws " + responseObject.Exception + "\n");
            }
        });

        // A new request replaces the one in flight, so events added while the upload runs go to
        // the next batch, not the one the callback clears.
        req = new PutRecordBatchRequest();
        req.DeliveryStreamName = "darkmoonfirehose";
    }

    private IEnumerator process()
    {
        while (true)
        {
            yield return new WaitForSeconds(3);

            if (req == null || req.Records.Count <= 0) continue;
            sendData();
        }
    }

    void add(Dictionary<string, object> data)
    {
        if (req == null) req = new PutRecordBatchRequest();

        req.DeliveryStreamName = "darkmoonfirehose";
        
        MemoryStream bc = new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data) + "\n"));
        
        req.Records.Add(new Record() { Data = bc });
    }

	public void sendEvent(string eventName, Dictionary<string, object> data, Dictionary<string, object> metrics, Dictionary<string, object> commonData)
	{
        if (data == null)
        {
            Debug.LogError("Analytics_AWS.sendEvent: Data parameter is null.");
            return;
        }

        if (metrics == null)
        {
            Debug.LogError("Analytics_AWS.sendEvent: Metrics parameter is null.");
            return;
        }

        if (commonData == null)
        {
            Debug.LogError("Analytics_AWS.sendEvent: Common data parameter is null.");
            return;
        }

        if (eventName == null)
        {
            Debug.LogError("Analytics_AWS.sendEvent: Event name is null.");
            return;
        }

        // The analytics client is set in Awake, so events sent before Awake has run are dropped
        // with this error.
        if (analyticsManager == null)
        {
            Debug.LogError("Analytics_AWS.sendEvent: Analytics manager is null.");
            return;
        }

		// Construct the event with the eventName used on the Amazon Mobile Analytics console
		CustomEvent analyticsEvent = new CustomEvent(eventName);
        
        // The record holds every non-null value under its plain key plus a prefixed copy. Later
        // loops overwrite earlier ones, so metrics win over data, and data over common data, for
        // the same plain key.
        Dictionary<string, object> all_data = new Dictionary<string, object>();
        all_data["event_type"] = eventName;
        all_data["col1"] = eventName;
        all_data["col2"] = "Analytics_AWS_COG11";
        all_data["event_timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        all_data["session_start_timestamp"] = session_start_timestamp;
        set_client_and_session_id(data);

        // Common data is always added as string attributes under a_ keys, even when numeric.
        foreach(string s in commonData.Keys)
        {
            if (commonData[s] == null) continue;
            all_data[s] = commonData[s];
            all_data["a_" + s] = commonData[s];
            analyticsEvent.AddAttribute(s, commonData[s].ToString());
        }

        // Numeric values become metrics and m_ keys, others attributes and a_ keys: data coins 5
        // and mode pvp give coins 5, m_coins 5, mode pvp, a_mode pvp, a metric coins 5.0 and an
        // attribute mode.
        foreach (string s in data.Keys)
        {
            if (data[s] == null) continue;
            all_data[s] = data[s];
            if(data[s].IsNumber())
            {
                all_data["m_" + s] = data[s];
                analyticsEvent.AddMetric(s, Convert.ToDouble(data[s]));
            }
            else
            {
                all_data["a_" + s] = data[s];
                analyticsEvent.AddAttribute(s, data[s].ToString());
            }
			
        }

        foreach (string s in metrics.Keys)
        {
            if (metrics[s] == null) continue;
            all_data[s] = metrics[s];

            if (metrics[s].IsNumber())
            {
                all_data["m_" + s] = metrics[s];
                analyticsEvent.AddMetric(s, Convert.ToDouble(metrics[s]));
            }
            else
            {
                all_data["a_" + s] = metrics[s];
                analyticsEvent.AddAttribute(s, metrics[s].ToString());
            }
        }

        add(all_data);

        analyticsManager.RecordEvent(analyticsEvent);
    }

    public void sendPaymentEvent(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, string eventName, float priceUSD, Dictionary<string, object> data, Dictionary<string, object> commonMetrics, Dictionary<string, object> commonData)
    {
        // Only the event name and the three dictionaries are forwarded; the payment arguments are
        // not recorded separately.
        sendEvent(eventName, data, commonMetrics, commonData);
    }

    /// <summary>
    /// Flushes on both pause and resume, since pauseStatus is not checked.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        sendData();
    }

    void OnApplicationQuit()
    {
        sendData();
        Debug.Log("Application ending after " + Time.time + " seconds");
    }

    private void OnDisable()
    {
        sendData();
    }

    public int eventsSent = 0;
}
