/*
 * Simulates a turn order where each person's priority is their speed plus their waiting time
 * scaled by the group size, and logs who acts. RunSim copies people into SimPerson entries and
 * sorts them in ascending order, so the next actor is the last array element. Each RunTurn lets
 * that entry act, ages everyone and sorts again.
 */
using UnityEngine;

public partial class SpeedSim : MonoBehaviour
{
    [System.Serializable]
    public partial class SimPerson : System.IComparable
    {
        public SimPerson()
        {
            name = string.Empty;
        }

        /// <summary>
        /// Waiting time is divided by the group size, so a full round of waiting adds about one
        /// unit of speed; e.g. speed 2 after 3 turns waited in a group of 3 gives 3.
        /// </summary>
        public float turnPrio { get { return speed + (turnsSinceLastTurn / count); } }

        public int CompareTo(object obj)
        {
            SimPerson person = (SimPerson)obj;

            // Near-equal priorities fall back to raw speed and then to the tie breaker, so the
            // sort order does not hinge on float noise.
            if (Core.Util.Approximately(person.turnPrio, turnPrio))
            {
                return Core.Util.Approximately(person.speed, speed) ? tieBreaker.CompareTo(person.tieBreaker) : speed.CompareTo(person.speed);
            }

            return turnPrio.CompareTo(person.turnPrio);
        }

        public void Log()
        {
            Debug.Log("      " + name + " " + speed + " + (" + turnsSinceLastTurn + " / " + count + ") = " + turnPrio);
        }
    }

    public void RunSim()
    {
        round = 1;
        sim = new SimPerson[people.Length];
        for (int idx = 0; idx < people.Length; idx++)
        {
            sim[idx] = new SimPerson();
            sim[idx].name = people[idx].name;
            sim[idx].speed = people[idx].speed;
            sim[idx].seedValue = people[idx].seedValue;
            sim[idx].tieBreaker = people[idx].tieBreaker;
            sim[idx].count = people.Length;
        }
        
        System.Array.Sort(sim);

        // setup initial turn counts
        for (int idx = 0; idx < sim.Length - 1; idx++)
        {
            sim[idx].turnsSinceLastTurn = sim[idx].seedValue;
        }

        string result = "RESULT\n";
        for (int frame = 0; frame < turns; frame++)
        {
            if (frame % people.Length == 0)
            {
                Debug.LogError("ROUND " + round);
                result += "\n   ROUND " + round + ": ";
                round++;
            }

            Debug.LogWarning("   TURN " + (frame + 1));
            result += sim[sim.Length - 1].name + " ";
            RunTurn();
        }
        Debug.Log(result);
        Debug.Log("total turns " + turns);

        // clear turn counts
        for (int idx = 0; idx < people.Length; idx++)
        {
            sim[idx].turnsSinceLastTurn = 0;
        }

        // With counters cleared, priority equals speed, so this sort orders the summary by speed.
        System.Array.Sort(sim);
        for(int index = 0; index < people.Length; index++)
        {
            Debug.Log(sim[index].name + " average wait " + turns / sim[index].turns + " turns taken " + sim[index].turns);
        }
    }

    private void RunTurn()
    {
        Log();
        // The actor's counter is zeroed before the loop below adds one to everyone, so it ends
        // this turn at 1, like someone who has waited one turn.
        sim[sim.Length - 1].turnsSinceLastTurn = 0;
        sim[sim.Length - 1].turns++;
        for (int idx = 0; idx < people.Length; idx++)
        {
            sim[idx].turnsSinceLastTurn++;
        }

        System.Array.Sort(sim);
    }

    private void Log()
    {
        for (int i = people.Length - 1; i >= 0; i--)
        {
            sim[i].Log();
        }
    }
}
