// The error codes of a server reply (ServerObj_Response.errorCode). OK is the code of a reply without
// error: the callers take any other code as a failure.
public static class ErrorCodes
{
	public const int OK = 0;
}
