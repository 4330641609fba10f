public class InvasionEvent
{
}
