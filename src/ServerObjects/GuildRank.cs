namespace ServerObjects
{
  public enum GuildRank
  {
  }
}
