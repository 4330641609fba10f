// While on its bearer, a killing blow leaves it standing: it comes back at once.
public class CantDieEffect : DeathlessEffect
{
}
