/*
 * Declares an ACOverride subtype that adds no members of its own.
 */
using UnityEngine;

public class BlockOverride : ACOverride
{
}
