public class EndpointsObject
{
}
