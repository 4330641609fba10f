/*
 * Generic numeric helpers: linear range remapping, plus Min, Max and Clamp over any IComparable<T>
 * type.
 */
using System;

public class MathUtil
{
    /// <summary>
    /// Linear and unclamped. For example, 5 in 0..10 maps to (5-0)*(100-0)/(10-0)+0 = 50 in 0..100,
    /// and 15 maps to 150. Equal oldMin and oldMax divide by zero, giving infinity or NaN.
    /// </summary>
    public static float ConvertRange(float value, float oldMin, float oldMax, float newMin, float newMax)
    {
        return ((value - oldMin) * (newMax - newMin) / (oldMax - oldMin)) + newMin;
    }

    public static T Min<T>(T a, T b) where T : IComparable<T>
    {
        return MinInternal<T>(new T[2] {a, b});
    }

    public static T Min<T>(params T[] parameters) where T : IComparable<T>
    {
        return MinInternal<T>(parameters);
    }

    /// <summary>
    /// A null or empty input returns default(T). Only a strictly smaller value replaces the current
    /// best, so on ties the earliest element is kept.
    /// </summary>
    static T MinInternal<T>(params T[] parameters) where T : IComparable<T>
    {
        if (parameters == null || parameters.Length == 0)
        {
            return default(T);
        }

        if (parameters.Length == 1)
        {
            return parameters[0];
        }

        T best = parameters[0];
        for (int i = 1; i < parameters.Length; ++i)
        {
            int result = parameters[i].CompareTo(best);
            if (result < 0)
            {
                best = parameters[i];
            }
        }

        return best;
    }

    public static T Max<T>(T a, T b) where T : IComparable<T>
    {
        return MaxInternal<T>(new T[2] { a, b });
    }

    public static T Max<T>(params T[] parameters) where T : IComparable<T>
    {
        return MaxInternal<T>(parameters);
    }

    /// <summary>
    /// Mirrors MinInternal: null or empty input returns default(T), and ties keep the earliest
    /// element.
    /// </summary>
    static T MaxInternal<T>(params T[] parameters) where T : IComparable<T>
    {
        if (parameters == null || parameters.Length == 0)
        {
            return default(T);
        }

        if (parameters.Length == 1)
        {
            return parameters[0];
        }

        T best = parameters[0];
        for (int i = 1; i < parameters.Length; ++i)
        {
            int result = parameters[i].CompareTo(best);
            if (result > 0)
            {
                best = parameters[i];
            }
        }

        return best;
    }

    /// <summary>
    /// Min is tested before max. For example, Clamp(15, 0, 10) returns 10 and Clamp(-3, 0, 10)
    /// returns 0. If min exceeds max, a value below min returns min.
    /// </summary>
    public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
    {
        return (value.CompareTo(min) < 0) ? min : (value.CompareTo(max) > 0 ? max : value);
    }
}
