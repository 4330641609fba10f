// The fields of MockServer: the instance that MockServer.Instance makes on first use.
public partial class MockServer
{
    private static MockServer instance;
}
