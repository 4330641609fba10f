/*
 * The constructor copies the response's stats, hero lists and hero total once. Missing hero lists
 * become empty lists, but missing stats stay null. Every method that reads m_Stats dereferences it
 * directly, so when IsFound is false those methods throw NullReferenceException; IsFound has to be
 * checked first. Hero lists are turned into new Character lists on every call.
 */
using System.Collections.Generic;

namespace ServerObjects
{
  // Another player's profile, as the server answered a profile request.
  public class PlayerProfile
  {
    private int m_PlayerID;
    private profileStatsObj m_Stats;
    private List<profileHeroObj> m_FavoriteHeroes;
    private List<profileHeroObj> m_AllHeroes;
    private int m_TotalHeroes;

    public PlayerProfile(ServerObj_Response response, int playerID)
    {
      m_PlayerID = playerID;
      m_Stats = response.stats;
      m_FavoriteHeroes = response.favoriteHeroes ?? new List<profileHeroObj>();
      m_AllHeroes = response.heroes ?? new List<profileHeroObj>();
      m_TotalHeroes = response.totalHeroes;
    }

    // A profile request for an unknown player comes back without stats.
    public bool IsFound()
    {
      return m_Stats != null;
    }

    public int GetPlayerID() { return m_PlayerID; }
    public string GetUserName() { return m_Stats.name; }
    public int GetUserLevel() { return m_Stats.level; }
    public int GetVipPoints() { return m_Stats.vipPoints; }
    public int GetAvatarClassID() { return m_Stats.avatarClassID; }
    public bool IsOnline() { return m_Stats.isOnline; }
    public int GetGuildID() { return m_Stats.guildId; }
    public string GetGuildName() { return m_Stats.guildName; }
    public int GetGuildFlag() { return m_Stats.guildFlag; }
    public int GetCurrentTrophies() { return m_Stats.trophies; }
    public int GetHighestTrophies() { return m_Stats.highestTrophies; }
    public int GetCurrentPvpTier() { return m_Stats.pvpTier; }
    public int GetStrongestHeroClassID() { return m_Stats.strongestHeroClassID; }
    public int GetFarthestBattleZone() { return m_Stats.farthestBattleZoneID; }
    /// <summary>
    /// Taken from the response as it is, not counted from the hero lists.
    /// </summary>
    public int GetTotalHeroesCount() { return m_TotalHeroes; }

    // The local player's own edits, kept in the profile on screen while the server is told.
    public void EditAvatarID(int avatarClassID) { m_Stats.avatarClassID = avatarClassID; }
    public void EditUserName(string name) { m_Stats.name = name; }

    public List<Character> GetFavoriteHeroes()
    {
      return ToCharacters(m_FavoriteHeroes);
    }

    // Every hero the player owns (the hero collection page).
    public List<Character> GetAllHeroes()
    {
      return ToCharacters(m_AllHeroes);
    }

    /// <summary>
    /// Builds a fresh list on each call and drops any hero whose classID has no GSCharacter, so the
    /// result can be shorter than the input. Upgrades are passed as null.
    /// </summary>
    private static List<Character> ToCharacters(List<profileHeroObj> profileHeroes)
    {
      List<Character> heroes = new List<Character>();
      foreach (profileHeroObj hero in profileHeroes)
      {
        GSCharacter staticCharacter = GSCharacter.ByClassID(hero.classID);
        if (staticCharacter != null)
        {
          heroes.Add(Character.FromCharacter(staticCharacter, hero.exp, hero.rank, hero.unitID, null, hero.unitKeys));
        }
      }

      return heroes;
    }

    // Newest first.
    public List<LifetimeAward> GetSortedLifetimeAwards()
    {
      // Copies into a new list so sorting never reorders the stats' own collection; null awards
      // give an empty list.
      List<LifetimeAward> awards = m_Stats.lifetimeAwards != null ? new List<LifetimeAward>(m_Stats.lifetimeAwards) : new List<LifetimeAward>();
      // Comparing y with x sorts in descending order, e.g. timestamps 5, 9, 7 become 9, 7, 5.
      // List.Sort is not stable, so equal timestamps end up in no fixed order.
      awards.Sort((x, y) => y.Timestamp.CompareTo(x.Timestamp));
      return awards;
    }
  }
}
