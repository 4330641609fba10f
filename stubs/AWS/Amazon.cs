// Stand-in for the AWS SDK for Unity, the parts Analytics_AWS uses: Amazon (UnityInitializer,
// AWSConfigs, RegionEndpoint), Amazon.Runtime, Amazon.CognitoIdentity and Amazon.Util.
// No AWS service is reached; see MobileAnalytics.cs and KinesisFirehose.cs for what is recorded.
using System;

namespace Amazon
{
    public static class UnityInitializer
    {
        public static void AttachToGameObject(UnityEngine.GameObject gameObject)
        {
        }
    }

    public static class AWSConfigs
    {
        public enum HttpClientOption
        {
            UnityWebRequest
        }

        public static HttpClientOption HttpClient { get; set; }
    }

    public class RegionEndpoint
    {
        public static readonly RegionEndpoint USEast1 = new RegionEndpoint("us-east-1");

        RegionEndpoint(string systemName)
        {
            SystemName = systemName;
        }

        public string SystemName { get; }

        public static RegionEndpoint GetBySystemName(string systemName)
        {
            return systemName == USEast1.SystemName ? USEast1 : new RegionEndpoint(systemName);
        }
    }
}

namespace Amazon.Runtime
{
    public abstract class AWSCredentials
    {
    }

    public class AmazonServiceResult<TRequest, TResponse>
    {
        public AmazonServiceResult(TRequest request, TResponse response, Exception exception)
        {
            Request = request;
            Response = response;
            Exception = exception;
        }

        public TRequest Request { get; }
        public TResponse Response { get; }
        public Exception Exception { get; }
    }

    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject);
}

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : Amazon.Runtime.AWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
        }
    }
}

namespace Amazon.Util
{
    // The code names this namespace only (Analytics_AWS.cs); nothing in it is called.
    public static class AWSSDKUtils
    {
    }
}
