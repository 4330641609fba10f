public class Mail
{
}
