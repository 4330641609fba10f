using UnityEngine;

// The PvP reward chest's effects: the idle one that plays until the chest opens, and the opening one.
public partial class PVPChestAnimController
{
	public ParticleSystem effectIdle;
	public ParticleSystem effectChestOpen;
}
