using Spine.Unity;

// The smoke played behind a pet when it is equipped: whether it is loading or already removed, and
// its skeleton.
public partial class PetEquip
{
	private bool loadingSmoke;
	private bool removedSmoke;
	private SkeletonGraphic smokeSkeletonGraphic;
}
