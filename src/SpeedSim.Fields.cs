// A developer's simulation of turn order by speed, with waiting turns raising priority: the people
// set up, their copies being simulated, how many turns to run and the round being counted.
public partial class SpeedSim
{
    public partial class SimPerson
    {
        public string name;
        public float speed;
        public float seedValue;
        public float tieBreaker;
        public float turnsSinceLastTurn;
        public int count;
        public int turns;
    }

    public SimPerson[] people = new SimPerson[0];
    public int turns;

    private SimPerson[] sim;
    private int round;
}
