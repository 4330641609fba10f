public class ProgressionEventProgress
{
}
