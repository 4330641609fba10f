namespace ServerObjects
{
  public class GGifts
  {
  }
}
