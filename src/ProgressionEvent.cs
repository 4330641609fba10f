public class ProgressionEvent
{
}
