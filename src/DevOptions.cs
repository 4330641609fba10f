/// <summary>
/// Developer switches of the store, shared by the whole process; all are off unless a developer
/// turns them on.
/// </summary>
public static class DevOptions
{
	// When on, the store treats purchases with real money as unavailable.
	public static bool FailDevPurchases = false;
}
