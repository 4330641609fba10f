using Newtonsoft.Json;
using System;
using Core;
using UnityEngine;

/// <summary>
/// Enum converter for use in Json serialization/deserialization.
/// Will serialize to and from enums that are named like their string values. i.e. Loop_Music = Loop_Music.
/// </summary>
/// <typeparam name="T">Generic enum type</typeparam>
public class EnumJsonConverter<T> : JsonConverter where T : struct
{
  /// <summary>
  /// Matches only T itself, not its nullable form.
  /// </summary>
  public override bool CanConvert(Type objectType)
  {
    return objectType == typeof(T);
  }

  public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
  {
    // Checked on each call because the struct constraint cannot require an enum.
    if (!typeof(T).IsEnum)
    {
      throw new ArgumentException(Str.Build("Generic type ", typeof(T).Name, ", must be an enum."));
    }

    T returnValue;

    try
    {
      // Matches names case-sensitively and also accepts numeric strings. A null token throws here
      // and falls through to InvalidValue.
      returnValue = (T)Enum.Parse(typeof(T), reader.Value.ToString());
    }
    catch
    {
      Debug.LogWarningFormat("Unable to convert {0} {1} while deserializing.", typeof(T).Name, reader.Value);
      // Bad input logs a warning and falls back to InvalidValue, so loading keeps going.
      returnValue = InvalidValue();
    }

    return returnValue;
  }

  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    if (!typeof(T).IsEnum)
    {
      throw new ArgumentException(Str.Build("Generic type ", typeof(T).Name, ", must be an enum."));
    }

    try
    {
      //We know T derives from Enum because of the first if statement when we started serializing
      var enumValue = (T)value;
      // Writes the name, not the number, so ReadJson can parse it back by name.
      writer.WriteValue(enumValue.ToString());
    }
    catch
    {
      // An empty string reads back as InvalidValue.
      writer.WriteValue(string.Empty);
    }
  }

  /// <summary>
  /// The value we want to default to for this specific enum type
  ///
  /// For example:
  /// class Overriden_Enum_Invalid_Value : EnumJsonConverter<Enum_Type> {public override Enum_Type InvalidValue(){return Enum_Type.Enum_Value;}}
  /// </summary>
  public virtual T InvalidValue()
  {
    // GetValues is ordered by underlying value, so the default is the lowest-valued member.
    var values = (T[])Enum.GetValues(typeof(T));

    if (values.Length <= 0)
    {
      throw new ArgumentException(Str.Build("Generic type ", typeof(T).Name, ", is an enum with no values."));
    }

    return values[0];
  }
}
