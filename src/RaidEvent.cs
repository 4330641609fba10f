public class RaidEvent
{
}
