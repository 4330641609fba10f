public class Settings
{
}
