public class FriendRequest
{
}
