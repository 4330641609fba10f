public class ActiveQuest
{
}
