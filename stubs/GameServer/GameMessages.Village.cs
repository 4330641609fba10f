// The game server's village messages (stand-in): the craft, which the level-up popup also sends for a
// level's rewards (menu_UserLevelPopup: village.craft with the level's craftingID, source "userLevelUp").
// A level of bindata/AccountLevelDB is claimed once the player's experience has reached it: its recipe
// gives its rows of gsbindata/CraftingItem and the level's keyID, which tells the game the level is
// shown. Any other recipe is the plain craft (DoCraft in GameMessages.cs, which refuses an in-app product's).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class GameMessages
    {
        [Message("village.craft")]
        JObject VillageCraft(JObject msg)
        {
            int craftingID = (int)msg["craftingID"];
            JToken level = ((Store.ReadData(Bundles + "bindata/AccountLevelDB.json") as JObject) ?? new JObject())
                .Properties().Select(l => l.Value).FirstOrDefault(l => craftingID > 0 && (int?)l["craftingID"] == craftingID);
            if (level == null)
            {
                return Craft(msg);
            }
            int keyID = (int?)level["keyID"] ?? 0;
            if (AccountLevel(P) < (int)level["level"])
            {
                return Fail("level " + level["level"] + " not reached");
            }
            if (keyID > 0 && P.keys.ContainsKey(keyID))
            {
                return Fail("level " + level["level"] + " already claimed");
            }
            JObject answer = DoCraft(craftingID, 1);
            if ((bool)answer["success"] && keyID > 0)
            {
                answer["keysAdded"] = KeysAdded(new[] { new KeyValuePair<int, int>(keyID, 1) })["keysAdded"];
            }
            return answer;
        }
    }
}
