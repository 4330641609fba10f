/// <summary>
/// The masks the Shard of Whispers hero can wear, one per affinity; the mask worn is the hero's
/// current affinity (by name). Masks are numbered from 0 in the handler's mask list.
/// </summary>
public enum SoWMaskType
{
    None = -1,
    Dark = 0,
    Elemental = 1,
    Gaea = 2,
    Mirror = 3,
    Wyld = 4
}
