using UnityEngine;
using UnityEngine.UI;

// Colour, greying and layer helpers called on the objects themselves.
public static class GraphicExtensions
{
	// Sets the graphic's untinted colour through UITintable, so the tints above it stay in effect.
	public static void SetBaseColor(this Graphic graphic, Color color)
	{
		UITintable.SetBaseColor(graphic, color);
	}

	// Greys out the object and what is under it, or gives it back its colours.
	public static void SetDesaturated(this GameObject gameObject, bool desaturated)
	{
		UIDesaturater.SetDesaturated(gameObject, desaturated);
	}

	// Puts the object and everything under it on the named layer.
	public static void SetLayer(this GameObject gameObject, string layerName)
	{
		Core.Util.SetLayer(gameObject, layerName);
	}

	// The same colour with another alpha.
	public static Color NewColor(this Color color, float alpha)
	{
		return Core.Util.NewColor(color, alpha);
	}
}
