using System;
using System.Reflection;

// Copies a static data row's fields into an object of a class built on the row's type, so the
// copy can change without touching the shared row.
public static class StaticDataCopy
{
	public static void CopyFields<T>(T from, T to) where T : class
	{
		for (Type type = typeof(T); type != null && type != typeof(object); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				field.SetValue(to, field.GetValue(from));
			}
		}
	}
}
