public class LocalUser
{
}
