namespace ServerObjects
{
  // A member's rank in his guild, lowest first. Goblin is the rank of a plain member; the titles
  // from Scholar to KeyMaster rank above it; Officer, ViceLeader and GuildLeader lead the guild.
  // Each rank has one name only: GuildRankSelector lists the ranks by Enum.GetValues.
  public enum GuildRank
  {
    Goblin = 0,
    Veteran,
    Elder,
    Scholar,
    Lancer,
    Mercenary,
    Scaleguard,
    Reaper,
    KeyMaster,
    Officer,
    ViceLeader,
    GuildLeader,
  }
}
