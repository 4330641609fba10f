namespace ServerObjects
{
  public class EventDataFromServer
  {
  }
}
