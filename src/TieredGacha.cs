/*
 * Declares a store event subtype that adds no members of its own.
 */
using UnityEngine;
using DB;
using Spine;
using Spine.Unity;

public class TieredGacha : StoreEvent 
{
}
