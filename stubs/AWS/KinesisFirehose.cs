// Stand-in for the AWS SDK's Kinesis Firehose client (Amazon.KinesisFirehose and its Model).
// PutRecordBatchAsync sends nothing: it keeps a copy of each record's bytes (as UTF-8 text) in
// UnsentRecords and answers through the callback that the service is not available.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Amazon.KinesisFirehose.Model;
using Amazon.Runtime;

namespace Amazon.KinesisFirehose.Model
{
    public class Record
    {
        public MemoryStream Data { get; set; }
    }

    public class PutRecordBatchRequest
    {
        public string DeliveryStreamName { get; set; }
        public List<Record> Records { get; set; } = new List<Record>();
    }

    public class PutRecordBatchResponse
    {
    }
}

namespace Amazon.KinesisFirehose
{
    public class AmazonKinesisFirehoseClient
    {
        public static readonly List<KeyValuePair<string, string>> UnsentRecords = new List<KeyValuePair<string, string>>();

        public AmazonKinesisFirehoseClient(AWSCredentials credentials, RegionEndpoint region)
        {
        }

        public void PutRecordBatchAsync(PutRecordBatchRequest request, AmazonServiceCallback<PutRecordBatchRequest, PutRecordBatchResponse> callback)
        {
            foreach (Record record in request.Records)
                UnsentRecords.Add(new KeyValuePair<string, string>(request.DeliveryStreamName, Encoding.UTF8.GetString(record.Data.ToArray())));
            callback?.Invoke(new AmazonServiceResult<PutRecordBatchRequest, PutRecordBatchResponse>(request, null,
                new InvalidOperationException("Amazon Kinesis Firehose is not available")));
        }
    }
}
