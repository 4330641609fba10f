using UnityEngine;

/// <summary>
/// Silence adds no behavior of its own beyond the base Effect.
/// </summary>
public class SilenceEffect : Effect
{
	public SilenceEffect() : base()
	{
	}
}
