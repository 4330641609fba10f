/*
 * Simulates a speed-ordered turn queue in which the actor rejoins at the back after acting and
 * then rolls to overtake the people ahead one at a time. The array is sorted once by speed with
 * the slowest first, so index 0 is the back of the queue and the last element acts each turn.
 * RunTurn moves that actor to the first index where a roll fails. Roll details build up in skips
 * and are printed and cleared by Log at the start of the next turn.
 */
using UnityEngine;

public partial class SpeedSim2 : MonoBehaviour
{
    [System.Serializable]
    public partial class SimPerson : System.IComparable
    {
        public SimPerson()
        {
            name = string.Empty;
            skips = string.Empty;
        }

        public int CompareTo(object obj)
        {
            SimPerson newPerson = (SimPerson)obj;

            if(Core.Util.Approximately(newPerson.speed, speed))
            {
                // Equal speeds, a person with himself too, compare as equal.
                return 0;
            }

            return speed.CompareTo(newPerson.speed);
        }

        public void Log()
        {
            Debug.Log("      " + name + " " + speed + " skipped: " + skips);
            skips = string.Empty;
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
        }

        System.Array.Sort(sim);

        result = "RESULT\n";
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

        System.Array.Sort(sim);
        for (int index = 0; index < people.Length; index++)
        {
            Debug.Log(sim[index].name + " average wait " + (float)turns / sim[index].turns + " turns taken " + sim[index].turns);
        }
    }

    private float SkipChance(SimPerson skipper, SimPerson skippie, int skipCount)
    {
        // The base chance rises from minSkipChance to maxSkipChance as the skipper's speed exceeds
        // the other's by up to 1, then is divided by the position plus one. For example, min 0.1,
        // max 0.5 and a speed gap of 0.5 give 0.3, or 0.15 at index 1.
        return Mathf.Lerp(minSkipChance, maxSkipChance, Mathf.Clamp01(skipper.speed - skippie.speed)) / skipCount;
    }

    private void RunTurn()
    {
        Log();
        SimPerson skipper = sim[sim.Length - 1];
        skipper.turns++;
        for (int idx = 0; idx < sim.Length; idx++)
        {
            float roll = Random.Range(0f, 1f);
            skipper.skips += " roll " + roll;
            if (roll < SkipChance(skipper, sim[idx], idx + 1))
            {
                skipper.skips += " win " + sim[idx].name;
                continue;
            }

            // Inserts the skipper at idx and shifts everyone from idx upward by one slot. The
            // value pushed off the end is the skipper itself, since it started in the last slot.
            // If every roll wins, the skipper stays last and acts again.
            SimPerson temp = skipper;
            for (int s = idx; s < sim.Length; s++)
            {
                SimPerson rotator = sim[s];
                sim[s] = temp;
                temp = rotator;
            }

            break;
        }
    }

    private void Log()
    {
        for(int i = people.Length - 1; i >= 0; i--)
        {
            sim[i].Log();
        }
    }
}
