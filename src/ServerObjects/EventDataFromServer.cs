namespace ServerObjects
{
  // The event data of the login answer.
  public class EventDataFromServer : EventData
  {
  }
}
