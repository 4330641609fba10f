public class SharedUnit
{
}
