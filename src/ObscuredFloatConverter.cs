/*
 * Lets Json.NET store ObscuredFloat fields as plain JSON numbers, and any value that fails to
 * convert in either direction becomes 0.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using System;

public class ObscuredFloatConverter : JsonConverter
{
  public override bool CanConvert(Type objectType)
  {
    return objectType == typeof(ObscuredFloat);
  }

  public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
  {
    try
    {
      // Json.NET reads numbers as double or long, so Convert.ToSingle narrows them. A null value
      // gives 0, and a non-numeric string throws.
      var returnValue = Convert.ToSingle(reader.Value);
      return (ObscuredFloat)returnValue;
    }
    catch
    {
      return (ObscuredFloat)0.0f;
    }
  }

  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    try
    {
      float floatValue = (ObscuredFloat)value;
      writer.WriteValue(floatValue);
    }
    catch
    {
      writer.WriteValue(0.0f);
    }
  }
}
