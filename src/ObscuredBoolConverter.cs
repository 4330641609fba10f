/*
 * Lets Json.NET store ObscuredBool fields as plain JSON booleans, converting through the type's
 * implicit bool casts in both directions.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using System;

public class ObscuredBoolConverter : JsonConverter
{
  public override bool CanConvert(Type objectType)
  {
    return objectType == typeof(ObscuredBool);
  }

  public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
  {
    try
    {
      // Convert.ToBoolean turns null into false and throws on any string other than true or false,
      // which lands in the fallback.
      var returnValue = Convert.ToBoolean(reader.Value);
      return (ObscuredBool)returnValue;
    }
    catch
    {
      return (ObscuredBool)false;
    }
  }

  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    try
    {
      bool boolValue = (ObscuredBool)value;
      writer.WriteValue(boolValue);
    }
    catch
    {
      writer.WriteValue(false);
    }
  }
}
