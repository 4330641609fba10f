namespace ServerObjects
{
  // A reward portal: the rewards on its tiles, the summons until the next epic reward, and the
  // seconds until it resets.
  public class PortalGacha
  {
    public string[] rewardIDs;
    public int epicCountdown;
    public float remainingSecs;
  }
}
