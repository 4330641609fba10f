public class ExpEvent
{
}
