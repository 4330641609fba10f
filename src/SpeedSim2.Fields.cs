// A developer's simulation of turn order by speed, where a faster person may skip ahead of a slower
// one by a chance that grows with the speed gap: the people, their copies, the skip chances, how
// many turns to run, the round and the text of the result.
public partial class SpeedSim2
{
    public partial class SimPerson
    {
        public string name;
        public float speed;
        public int turns;
        public string skips;
    }

    public SimPerson[] people = new SimPerson[0];
    public int turns;
    public float minSkipChance;
    public float maxSkipChance;

    private SimPerson[] sim;
    private int round;
    private string result;
}
