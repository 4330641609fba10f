/*
 * A static data row for one battle in a challenge event, with its floor, battle, reward item and
 * bonus ally.
 */
using UnityEngine;

[System.Serializable]
public class GSChallengeEventBattle : GSStaticData<GSChallengeEventBattle>
{
        

        // the actual assosiated database id
        public          string      challengeEventID          = null;
        /// <summary>
        /// Position of this battle within the event named by challengeEventID.
        /// </summary>
        public          int         battleIndex;
        public          int         floor;
        public          int         battleID;
        public          int         rewardItemID;
        public          string      bonusAllyID              = null;
}
