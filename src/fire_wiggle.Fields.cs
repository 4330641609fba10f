// The particle system's starting values, which the wiggle varies around, and its two timers.
public partial class fire_wiggle
{
	private float initial_start_speed;
	private float initial_emission_rate;
	private float initial_lifetime;
	private float initial_size;
	private float t;
	private float wiggle_t;
}
