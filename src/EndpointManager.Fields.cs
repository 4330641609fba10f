// EndpointManager's fields (the methods are in EndpointManager.cs).
public partial class EndpointManager
{
    // The endpoints that the start used; a later check that finds other servers asks for a restart.
    private EndpointsObject initialEndpoints;

    // Seconds between the periodic checks; zero until Initialize has finished.
    private float interval;
    // Time.realtimeSinceStartup of the next periodic check.
    private float nextCheck;
}
