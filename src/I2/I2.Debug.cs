/*
 * Attribute carrying a display name, an optional tooltip and a horizontal indent for a property
 * drawer. The name-only constructor sets the indent to 0.
 */
using UnityEngine;
using Core;

namespace I2
{
	public class RenameAttribute : PropertyAttribute
	{
		public readonly string Name;
		public readonly string Tooltip;
		public readonly int HorizSpace;
		
		public RenameAttribute(int hspace, string name, string tooltip=null)
		{
			Name = name;
			Tooltip = tooltip;
			HorizSpace = hspace;
		}

		public RenameAttribute(string name, string tooltip=null) : this(0, name, tooltip)
		{ }
	}
}
