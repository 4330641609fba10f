using Amazon.KinesisFirehose;
using Amazon.KinesisFirehose.Model;

// The Firehose client and the batch of records waiting to be sent, and the ids of this client and
// session with the session's start.
public partial class Analytics_AWS
{
	private AmazonKinesisFirehoseClient c;
	private PutRecordBatchRequest req;
	private string client_id;
	private string session_id;
	private string session_start_timestamp;
}
