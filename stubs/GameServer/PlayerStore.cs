// The accounts the game-server stand-in keeps (each game install that creates a user is one player:
// account, resources, heroes and keys) and the state they share, saved to one file after each change so
// that a restart of either side keeps every account that the game stored. Player and ServerState are
// partial: each area of messages keeps its own fields in its own file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class HeroRecord
    {
        public int classID;
        public int exp;
        public int rank = 1;
        public string name;
        public Dictionary<int, int> unitKeys = new Dictionary<int, int>();
    }

    public class StaminaRecord
    {
        public int staminaType;
        public int amountUsed;
        // When amountUsed was counted (server time; 0: never); the game reads the seconds since as elapsedTime.
        public long usedAt;
        public long elapsedTime => usedAt > 0 ? PlayerStore.Now() - usedAt : 0;
    }

    public partial class Player
    {
        public int userID;
        public string pass;
        public string username;
        public string abTest;
        public long creationTimestamp;
        public long exp;
        public Dictionary<int, long> currency = new Dictionary<int, long>();
        public Dictionary<int, int> items = new Dictionary<int, int>();
        public Dictionary<int, HeroRecord> units = new Dictionary<int, HeroRecord>();
        public int nextUnitID = 1;
        public Dictionary<int, int> keys = new Dictionary<int, int>();
        public Dictionary<int, StaminaRecord> stamina = new Dictionary<int, StaminaRecord>();
        public Dictionary<string, JToken> qualifiers = new Dictionary<string, JToken>();
        public int avatarClassID;
        public Dictionary<string, string> links = new Dictionary<string, string>();
        // Passwords of the accounts whose platform sign-in found this account linked (the recovery popup logs in with them).
        public List<string> recoveryPasses = new List<string>();
        public List<string> newsRead = new List<string>();
        public Dictionary<string, int> storePurchases = new Dictionary<string, int>();
        public string battleOverKey;
        public int battleID;
        public string sessionID;
    }

    // Every account by user id, and what the players share.
    public partial class ServerState
    {
        public Dictionary<int, Player> players = new Dictionary<int, Player>();
    }

    public class PlayerStore
    {
        readonly string path;
        readonly string dataDir;

        public ServerState State { get; private set; }
        // The player whose message is being answered (the one its session names).
        public Player Current { get; set; }
        public IEnumerable<Player> Players => State.players.Values;
        public string Folder => Path.GetDirectoryName(path);

        public PlayerStore(string path, string dataDir)
        {
            this.path = Path.GetFullPath(path);
            this.dataDir = dataDir;
            Directory.CreateDirectory(Folder);
            State = File.Exists(this.path) ? JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(this.path)) : null;
            State = State ?? new ServerState();
        }

        public void Save()
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(State, Formatting.Indented));
        }

        public Player Find(int userID)
        {
            return State.players.TryGetValue(userID, out Player p) ? p : null;
        }

        public Player BySession(string sessionID)
        {
            return sessionID == null ? null : Players.FirstOrDefault(p => p.sessionID == sessionID);
        }

        // A data set of the data folder with its parts, read when asked so that an edit counts at once; null if missing.
        public JToken ReadData(string file)
        {
            return Program.ReadJson(Path.Combine(dataDir, file));
        }

        // The server's clock: the real time moved by GAMESERVER_CLOCK_OFFSET seconds (0 when unset), so
        // that a week's or an event's end can be reached without waiting.
        public static long ClockOffset = long.TryParse(Environment.GetEnvironmentVariable("GAMESERVER_CLOCK_OFFSET"), out long offset) ? offset : 0;

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ClockOffset;
        }

        // A new account takes the next user id. Its start (resources, heroes, keys) comes from
        // data/server/newuser.json.
        public Player CreateAccount()
        {
            JObject start = (JObject)ReadData("server/newuser.json");
            var p = new Player
            {
                userID = (State.players.Count > 0 ? State.players.Keys.Max() : 0) + 1,
                pass = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                abTest = (string)start["abTest"],
                creationTimestamp = Now(),
                exp = (long?)start["exp"] ?? 0,
            };
            p.username = (string)start["usernamePrefix"] + p.userID;
            // Hero ids are unique across the accounts (one table of heroes), as both sides of a match stand in one battle.
            p.nextUnitID = p.userID * 100000 + 1;
            p.currency = start["currency"]?.ToObject<Dictionary<int, long>>() ?? new Dictionary<int, long>();
            p.items = start["items"]?.ToObject<Dictionary<int, int>>() ?? new Dictionary<int, int>();
            p.keys = start["keys"]?.ToObject<Dictionary<int, int>>() ?? new Dictionary<int, int>();
            foreach (int staminaType in start["staminaTypes"]?.ToObject<int[]>() ?? new int[0])
            {
                p.stamina[staminaType] = new StaminaRecord { staminaType = staminaType };
            }
            p.GiveStartPets(start);
            foreach (JObject hero in start["heroes"] ?? new JArray())
            {
                AddHero(p, (int)hero["classID"], (int?)hero["rank"] ?? 1, (string)hero["name"]);
            }
            State.players[p.userID] = p;
            Current = p;
            Save();
            return p;
        }

        public static int AddHero(Player p, int classID, int rank, string name)
        {
            int id = p.nextUnitID++;
            p.units[id] = new HeroRecord { classID = classID, rank = rank, name = name };
            return id;
        }
    }
}
