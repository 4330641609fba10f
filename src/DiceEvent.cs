public class DiceEvent
{
}
