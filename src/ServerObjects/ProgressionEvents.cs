namespace ServerObjects
{
  public class ProgressionEvents
  {
  }
}
