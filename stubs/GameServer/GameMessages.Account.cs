// The game server's account messages, not rebuilt: the player's name (free from the account name menu, the profile's for gsbindata Properties
// "rename player cost crowns"; 4 to 12 characters matching "name validation regex", as the game's name
// menus check), his avatar (a hero class he owns), the profile others see (user.getProfile, from the kept
// account: level, VIP, guild, trophies and league, heroes, the lifetime awards its final ranks reached), the sign-in accounts linked to him (user.* and
// facebook.*: one platform id names at most one account; linking it elsewhere takes it over) and the
// feedback he sends, kept in ServerState.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class FeedbackRecord
    {
        public int userID;
        public long ts;
        public string platform;
        public string model;
        public string os;
        public string message;
    }

    public partial class ServerState
    {
        public List<FeedbackRecord> feedback = new List<FeedbackRecord>();
    }

    public partial class Player
    {
        public int pvpHighestTrophies;
        public List<JObject> lifetimeAwards = new List<JObject>();
    }

    public partial class GameMessages
    {
        const int NameMinLength = 4;
        const int NameMaxLength = 12;
        // How many of his heroes the profile shows as favourites when he keeps no PvP defence.
        const int ProfileFavorites = 5;
        // Seen within this many seconds: online.
        const long OnlineSeconds = 300;

        [Message("user.changeName")]
        JObject ChangeAccountName(JObject msg)
        {
            string name = (string)msg["userName"] ?? string.Empty;
            string invalid = InvalidName(name);
            if (invalid != null)
            {
                return Fail(invalid);
            }
            P.username = name;
            return Ok();
        }

        [Message("user.changeNameWithCost")]
        JObject ChangeNameWithCost(JObject msg)
        {
            string name = (string)msg["userName"] ?? string.Empty;
            string invalid = InvalidName(name);
            if (invalid != null)
            {
                return Fail(invalid);
            }
            long cost = (long)PropertyNumber("rename player cost crowns");
            long crowns = P.currency.TryGetValue(1, out long have) ? have : 0;
            if (crowns < cost)
            {
                return Fail("not enough crowns: " + crowns + " < " + cost);
            }
            P.currency[1] = crowns - cost;
            P.username = name;
            var answer = Ok();
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        [Message("user.changeAvatar")]
        JObject ChangeAvatarClass(JObject msg)
        {
            int classID = (int?)msg["classID"] ?? 0;
            if (!P.units.Values.Any(u => u.classID == classID))
            {
                return Fail("hero class " + classID + " not owned");
            }
            P.avatarClassID = classID;
            return Ok();
        }

        // An unknown user gets an answer without stats (PlayerProfile.IsFound: the game's unknown-user popup).
        [Message("user.getProfile")]
        JObject GetProfile(JObject msg)
        {
            Player p = Store.Find((int?)msg["targetUserID"] ?? 0);
            var answer = Ok();
            if (p == null)
            {
                return answer;
            }
            var strongest = p.units.OrderByDescending(u => u.Value.rank).ThenByDescending(u => u.Value.exp).ToList();
            var favorites = p.pvpDefenders.Where(p.units.ContainsKey).Select(id => new KeyValuePair<int, HeroRecord>(id, p.units[id])).ToList();
            if (favorites.Count == 0)
            {
                favorites = strongest.Take(ProfileFavorites).ToList();
            }
            answer["stats"] = ProfileStats(p);
            answer["favoriteHeroes"] = new JArray(favorites.Select(ProfileHero));
            answer["heroes"] = new JArray(p.units.Select(ProfileHero));
            answer["totalHeroes"] = p.units.Values.Select(u => u.classID).Distinct().Count();
            return answer;
        }

        // The player's profile stats, as user.getProfile and the login give them.
        JObject ProfileStats(Player p)
        {
            GuildRecord g = GuildOf(p);
            var strongest = p.units.OrderByDescending(u => u.Value.rank).ThenByDescending(u => u.Value.exp).ToList();
            return new JObject
            {
                ["name"] = p.username, ["level"] = AccountLevel(p), ["vipPoints"] = p.vipPoints, ["avatarClassID"] = p.avatarClassID,
                ["isOnline"] = PlayerStore.Now() - p.lastSeen < OnlineSeconds,
                ["guildId"] = p.guildID, ["guildName"] = g?.name ?? string.Empty, ["guildFlag"] = g?.flag ?? 0,
                ["trophies"] = p.pvpTrophies, ["highestTrophies"] = Math.Max(p.pvpHighestTrophies, p.pvpTrophies), ["pvpTier"] = PvpTier(p.pvpTrophies),
                ["strongestHeroClassID"] = strongest.Count > 0 ? strongest[0].Value.classID : 0,
                ["strongestHeroUnitID"] = strongest.Count > 0 ? strongest[0].Key : 0,
                ["lifetimeAwards"] = new JArray(p.lifetimeAwards),
            };
        }

        // A competition's final rank kept as a lifetime award where gsbindata LifetimeAward has a row of its
        // linking id that the rank reaches (at most its minRank).
        void KeepLifetimeAward(string linkingID, int rank)
        {
            if (rank > 0 && Rows("LifetimeAward").Any(r => (string)r["linkingID"] == linkingID && rank <= (int)r["minRank"]))
            {
                P.lifetimeAwards.Add(new JObject { ["linkingID"] = linkingID, ["rank"] = rank, ["timestamp"] = PlayerStore.Now() });
            }
        }

        static JObject ProfileHero(KeyValuePair<int, HeroRecord> u)
        {
            return new JObject
            {
                ["unitID"] = u.Key, ["classID"] = u.Value.classID, ["rank"] = u.Value.rank, ["exp"] = u.Value.exp,
                ["name"] = u.Value.name ?? string.Empty, ["unitKeys"] = JObject.FromObject(u.Value.unitKeys),
            };
        }

        // ---- sign-in accounts

        // The platform id moves to this player (taken from any other it named).
        [Message("user.linkAccount")]
        JObject LinkPlatformAccount(JObject msg)
        {
            string platform = (string)msg["platform"];
            string id = (string)msg["platformUserID"];
            if (string.IsNullOrEmpty(platform) || string.IsNullOrEmpty(id))
            {
                return Fail("no platform account to link");
            }
            Link(platform, id);
            return Ok();
        }

        // The account the platform id is linked to, if any (AccountRecoveryPopup, menu_Options02 read accountConflicts).
        [Message("user.checkForlinkedAccount")]
        JObject CheckForLinkedPlatformAccount(JObject msg)
        {
            string platform = (string)msg["platform"];
            string id = (string)msg["platformID"];
            Player linked = LinkedTo(platform, id);
            var answer = Ok();
            if (linked != null)
            {
                // The recovery popup restarts as the linked account with this account's password (AccountRecoveryPopup.ButtonRestartOkay).
                if (linked != P && !linked.recoveryPasses.Contains(P.pass)) linked.recoveryPasses.Add(P.pass);
                answer["accountConflicts"] = new JObject
                {
                    ["userID"] = linked.userID, ["username"] = linked.username, ["level"] = AccountLevel(linked),
                    ["platform"] = platform, ["platformID"] = id,
                };
            }
            return answer;
        }

        // The account's owner (its user id and password) drops the platform's link.
        [Message("user.removeSocialLink")]
        JObject RemovePlatformLink(JObject msg)
        {
            Player p = Store.Find((int?)msg["userID"] ?? 0);
            if (p == null || (string)msg["password"] != p.pass)
            {
                return Fail("wrong user id or password");
            }
            string platform = (string)msg["platform"] ?? string.Empty;
            if (!p.links.TryGetValue(platform, out string id) || (msg["platformID"] != null && id != (string)msg["platformID"]))
            {
                return Fail("no " + platform + " account linked to user " + p.userID);
            }
            p.links.Remove(platform);
            return Ok();
        }

        // A Facebook id links only while no other account holds it; overrideLink takes it over.
        [Message("facebook.link")]
        JObject LinkFacebook(JObject msg)
        {
            string id = (string)msg["fbid"];
            Player linked = LinkedTo("fb", id);
            if (string.IsNullOrEmpty(id) || (linked != null && linked != P))
            {
                return Fail(string.IsNullOrEmpty(id) ? "no facebook id" : "facebook id linked to user " + linked.userID);
            }
            Link("fb", id);
            return Ok();
        }

        [Message("facebook.overrideLink")]
        JObject OverrideFacebookLink(JObject msg)
        {
            string id = (string)msg["fbid"];
            if (string.IsNullOrEmpty(id))
            {
                return Fail("no facebook id");
            }
            Link("fb", id);
            return Ok();
        }

        [Message("village.feedback")]
        JObject Feedback(JObject msg)
        {
            string message = ((string)msg["message"] ?? string.Empty).Trim();
            if (message.Length == 0)
            {
                return Fail("empty feedback");
            }
            Store.State.feedback.Add(new FeedbackRecord
            {
                userID = P.userID, ts = PlayerStore.Now(), platform = (string)msg["platform"], model = (string)msg["model"], os = (string)msg["os"], message = message,
            });
            return Ok();
        }

        // ---- helpers

        // The game's own name rules (menu_AccountName.GetNameErrors), with the data's regex; null when the name is good.
        string InvalidName(string name)
        {
            if (name.Length < NameMinLength)
            {
                return "name too short";
            }
            if (name.Length > NameMaxLength)
            {
                return "name too long";
            }
            string pattern = Property("name validation regex");
            if (pattern != null && !Regex.IsMatch(name, pattern))
            {
                return "name has invalid characters";
            }
            return null;
        }

        Player LinkedTo(string platform, string id)
        {
            return string.IsNullOrEmpty(id) ? null : Store.Players.FirstOrDefault(p => p.links.TryGetValue(platform ?? string.Empty, out string linked) && linked == id);
        }

        void Link(string platform, string id)
        {
            foreach (Player other in Store.Players.Where(p => p != P && p.links.TryGetValue(platform, out string linked) && linked == id))
            {
                other.links.Remove(platform);
            }
            P.links[platform] = id;
        }
    }
}
