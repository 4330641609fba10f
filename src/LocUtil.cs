using I2.Loc;
using UnityEngine.UI;

// Localization helpers over I2: a term's translation (a missing term reads as its own name), with
// its {0}, {1}... filled from the arguments and an optional case change, and its assignment to a
// Text.
public static class LocUtil
{
	public static string Localize(this string term, params object[] args)
	{
		string translation = LocalizationManager.GetTranslation(term);
		return args == null || args.Length == 0 ? translation : string.Format(translation, args);
	}

	public static string Localize(this string term, Localize.TermModification modification, params object[] args)
	{
		return Modify(Localize(term, args), modification);
	}

	// An enum value's term is its name, so an untranslated value shows as that name.
	public static string LocalizeEnum(object value)
	{
		return Localize(value.ToString());
	}

	public static void LocalizeAndAssignText(this Text target, string term, params object[] args)
	{
		AssignText(target, Localize(term, args));
	}

	public static void LocalizeAndAssignText(this Text target, Localize.TermModification modification, string term, params object[] args)
	{
		AssignText(target, Localize(term, modification, args));
	}

	public static void AssignText(this Text target, string value)
	{
		target.text = value;
	}

	static string Modify(string text, Localize.TermModification modification)
	{
		switch (modification)
		{
			case I2.Loc.Localize.TermModification.ToUpper: return text.ToUpper();
			case I2.Loc.Localize.TermModification.ToLower: return text.ToLower();
			default: return text;
		}
	}
}
