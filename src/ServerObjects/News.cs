namespace ServerObjects
{
  public class News
  {
  }
}
