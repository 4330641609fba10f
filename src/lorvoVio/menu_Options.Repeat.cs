/*
 * Declares an options menu class in the lorvoVio namespace that derives from GameMenu and adds
 * only an empty constructor.
 */
using I2.Loc;
using Core;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Facebook.Unity;
using ServerObjects;
using Newtonsoft.Json.Linq;
using Stores;
using Spine.Unity;

namespace lorvoVio
{
	public class menu_Options : GameMenu
	{
		#region Constructors

		public menu_Options()
		{
		}

		#endregion
	}
}
