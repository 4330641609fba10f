using System;
using System.Collections.Generic;

// Keeps the pets of the signed-in user in step when a menu equips, activates, upgrades or sells
// one locally (the server is told by the menus themselves), and tells the other menus.
public static class PetManager
{
	public static event Action<Pet, string> OnPetActivated;
	public static event Action<Pet, string> OnPetEquipped;
	public static event Action<Pet, string> OnPetUpgraded;
	public static event Action<Pet, string> OnPetSold;
	public static event Action<List<Pet>, string> OnAnyUpdate;

	// The pet becomes the active one of the hero it is equipped to; that hero's other pets stop
	// being active.
	public static void ActivatePet(Pet pet, string source)
	{
		if (pet == null)
		{
			return;
		}
		List<Pet> updated = new List<Pet> { pet };
		foreach (Pet other in UserPets())
		{
			if (other != pet && other.active && other.unitID == pet.unitID)
			{
				other.active = false;
				updated.Add(other);
			}
		}
		pet.active = true;
		ClearCachedPet(pet.unitID);
		if (OnPetActivated != null)
		{
			OnPetActivated(pet, source);
		}
		AnyUpdate(updated, source);
	}

	public static void DeactivatePet(Pet pet, string source)
	{
		if (pet == null)
		{
			return;
		}
		pet.active = false;
		ClearCachedPet(pet.unitID);
		AnyUpdate(new List<Pet> { pet }, source);
	}

	public static void EquipPet(Pet pet, string source)
	{
		if (pet == null)
		{
			return;
		}
		StoreInUser(pet);
		ClearCachedPet(pet.unitID);
		if (OnPetEquipped != null)
		{
			OnPetEquipped(pet, source);
		}
		AnyUpdate(new List<Pet> { pet }, source);
	}

	public static void UnequipPet(Pet pet, string source)
	{
		if (pet == null)
		{
			return;
		}
		int unitID = pet.unitID;
		pet.unitID = 0;
		pet.active = false;
		StoreInUser(pet);
		ClearCachedPet(unitID);
		AnyUpdate(new List<Pet> { pet }, source);
	}

	public static void UpgradePet(Pet pet, string source)
	{
		if (pet == null)
		{
			return;
		}
		StoreInUser(pet);
		if (OnPetUpgraded != null)
		{
			OnPetUpgraded(pet, source);
		}
		AnyUpdate(new List<Pet> { pet }, source);
	}

	private static IEnumerable<Pet> UserPets()
	{
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.pets == null)
		{
			return new Pet[0];
		}
		return new List<Pet>(BlitzHelper.currentUser.pets.Values);
	}

	private static void StoreInUser(Pet pet)
	{
		if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.pets != null)
		{
			BlitzHelper.currentUser.pets[pet.petID] = pet;
		}
	}

	private static void ClearCachedPet(int unitID)
	{
		Character character;
		if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.units != null && BlitzHelper.currentUser.units.TryGetValue(unitID, out character) && character != null)
		{
			character.ClearCachedPet();
		}
	}

	private static void AnyUpdate(List<Pet> pets, string source)
	{
		if (OnAnyUpdate != null)
		{
			OnAnyUpdate(pets, source);
		}
	}
}
