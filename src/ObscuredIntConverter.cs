/*
 * Lets Json.NET store ObscuredInt fields as plain JSON integers, falling back to 0 when either
 * direction fails.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using System;

public class ObscuredIntConverter : JsonConverter
{
  public override bool CanConvert(Type objectType)
  {
    return objectType == typeof(ObscuredInt);
  }

  public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
  {
    try
    {
      // Convert.ToInt32 rounds fractions to the nearest even number, so 2.5 reads as 2, and it
      // throws outside int range.
      var returnValue = Convert.ToInt32(reader.Value);
      return (ObscuredInt)returnValue;
    }
    catch
    {
      return (ObscuredInt)0;
    }
  }

  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    try
    {
      int intValue = (ObscuredInt)value;
      writer.WriteValue(intValue);
    }
    catch
    {
      writer.WriteValue(0);
    }
  }
}
