// The one player the game-server stand-in keeps: account, resources, heroes and keys, saved to a
// file after each change so that a restart of either side keeps the account that the game stored.
using System;
using System.Collections.Generic;
using System.IO;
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
        public long elapsedTime;
    }

    public class Player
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
        public List<string> newsRead = new List<string>();
        public Dictionary<string, int> storePurchases = new Dictionary<string, int>();
        public string battleOverKey;
        public int battleID;
        public string sessionID;
    }

    public class PlayerStore
    {
        readonly string path;
        readonly string dataDir;

        public Player Current { get; private set; }
        public string Folder => Path.GetDirectoryName(path);

        public PlayerStore(string path, string dataDir)
        {
            this.path = Path.GetFullPath(path);
            this.dataDir = dataDir;
            Directory.CreateDirectory(Folder);
            if (File.Exists(this.path))
            {
                Current = JsonConvert.DeserializeObject<Player>(File.ReadAllText(this.path));
            }
        }

        public void Save()
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(Current, Formatting.Indented));
        }

        // A file of the data folder, read when asked so that an edit counts at once; null if missing.
        public JToken ReadData(string file)
        {
            string full = Path.Combine(dataDir, file);
            return File.Exists(full) ? JToken.Parse(File.ReadAllText(full)) : null;
        }

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        // A new account replaces the one kept before; its id follows the last one, so the old
        // credentials no longer log in. Its start (resources, heroes, keys) comes from data/server/newuser.json.
        public Player CreateAccount()
        {
            JObject start = (JObject)ReadData("server/newuser.json");
            var p = new Player
            {
                userID = (Current != null ? Current.userID : 0) + 1,
                pass = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                abTest = (string)start["abTest"],
                creationTimestamp = Now(),
                exp = (long?)start["exp"] ?? 0,
            };
            p.username = (string)start["usernamePrefix"] + p.userID;
            p.currency = start["currency"]?.ToObject<Dictionary<int, long>>() ?? new Dictionary<int, long>();
            p.items = start["items"]?.ToObject<Dictionary<int, int>>() ?? new Dictionary<int, int>();
            p.keys = start["keys"]?.ToObject<Dictionary<int, int>>() ?? new Dictionary<int, int>();
            foreach (int staminaType in start["staminaTypes"]?.ToObject<int[]>() ?? new int[0])
            {
                p.stamina[staminaType] = new StaminaRecord { staminaType = staminaType };
            }
            foreach (JObject hero in start["heroes"] ?? new JArray())
            {
                AddHero(p, (int)hero["classID"], (int?)hero["rank"] ?? 1, (string)hero["name"]);
            }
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
