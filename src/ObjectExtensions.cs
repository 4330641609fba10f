// Type checks on boxed values, as the analytics senders sort their data.
public static class ObjectExtensions
{
	// Whether the value is one of the numeric types.
	public static bool IsNumber(this object value)
	{
		return value is sbyte || value is byte || value is short || value is ushort
			|| value is int || value is uint || value is long || value is ulong
			|| value is float || value is double || value is decimal;
	}
}
