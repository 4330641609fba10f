using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Developer menu that grants or clears fragments, essences and forge dust through the server.
/// While a request is in flight, every selectable control and the back button stay disabled until
/// the response arrives.
/// </summary>
public class menu_DevGear : GameMenu
{
	/// <summary>
	/// Forge dust is handled as a single item id rather than a catalogue category, so it has no
	/// dropdown.
	/// </summary>
	private const int FORGE_DUST_ID = 23;

	[Header("Fragments")]
	[SerializeField] private InputField m_FragmentsInput;
	[SerializeField] private Dropdown m_FragmentsDropdown;
	[SerializeField] private Text m_CurrentFragmentsText;
	[SerializeField] private Button m_AddSelectedFragmentButton;
	[SerializeField] private Button m_AddAllFragmentsButton;
	[SerializeField] private Button m_EmptySelectedFragmentButton;
	[SerializeField] private Button m_EmptyAllFragmentsButton;

	[Header("Essences")]
	[SerializeField] private InputField m_EssencesInput;
	[SerializeField] private Dropdown m_EssencesDropdown;
	[SerializeField] private Text m_CurrentEssencesText;
	[SerializeField] private Button m_AddSelectedEssenceButton;
	[SerializeField] private Button m_AddAllEssencesButton;
	[SerializeField] private Button m_EmptySelectedEssenceButton;
	[SerializeField] private Button m_EmptyAllEssencesButton;

	[Header("Forge Dust")]
	[SerializeField] private InputField m_ForgeDustInput;
	[SerializeField] private Button m_AddForgeDustButton;
	[SerializeField] private Button m_EmptyForgeDustButton;
	[SerializeField] private Text m_CurrentForgeDustText;

	private bool m_Initialized = false;
	/// <summary>
	/// Set by AddItems and cleared only in OnResponseReceived; if the callback never fires, the
	/// menu stays locked with the back button blocked.
	/// </summary>
	private bool m_WaitingForResponse = false;

	// Cached known lists.
	private List<GSItem> m_FragmentItems = null;
	private List<GSItem> m_EssenceItems = null;

	//---------------------------GameMenu---------------------------------

	protected override void OnEnable()
	{
		base.OnEnable();

		// Init runs on every enable but only does work the first time, so button listeners are
		// never registered twice.
		Init();
	}

	//-----------------------------------------------------------------------

	public override void CloseMenu()
	{
		// Can't click the back button if we are busy waiting for a response.
		if (m_WaitingForResponse == true)
		{
			// The menu stays open until the server answers, so the controls are not re-enabled on
			// a menu that has already closed.
			return;
		}

		// Otherwise perform the default behaviour.
		base.CloseMenu();
	}

	//-----------------------------------------------------------------------

	private void Init()
	{
		if (m_Initialized)
		{
			return;
		}

		// Each setup reads the user's current counts to fill its quantity text, so the user data
		// must already be loaded when the menu first opens.
		SetupFragments();
		SetupEssences();
		SetupForgeDust();

		// Set only after all three setups finish, so an exception partway through lets the next
		// enable retry and add duplicate listeners for the parts that did succeed.
		m_Initialized = true;
	}

	//-----------------------------------------------------------------------

	private void AddItems(List<ServerManager.AddItemObj> items)
	{
		// Set this true so we cannot click the back button while we are waiting.
		m_WaitingForResponse = true;

		//Set all the interactable ones to be off until we are done sending things
		SetSelectablesInteractable(false);

		// Send the message to server.
		ServerManager.Instance.SendMSG_addItems(items, OnResponseReceived);
	}

	//-----------------------------------------------------------------------

	private void OnResponseReceived(ServerObjects.ServerObj_Response response)
	{
		// Cleared before the controls are re-enabled, so the click handlers accept input again as
		// soon as the buttons become usable.
		m_WaitingForResponse = false;
		SetSelectablesInteractable(true);

		// Reload the current fragment and essence counts so we update them.
		UpdateCurrentFragmentText(m_FragmentsDropdown.value);
		UpdateCurrentEssenceText(m_EssencesDropdown.value);
		UpdateForgeDustText();
	}

	//-----------------------------------------------------------------------

	private void SetSelectablesInteractable(bool interactable)
	{
		// Passing true also includes inactive children, so hidden controls come back with the same
		// interactable state as the visible ones.
		Selectable[] selectables = GetComponentsInChildren<Selectable>(true);
		for (int i = 0; i < selectables.Length; i++)
		{
			selectables[i].interactable = interactable;
		}
	}

	//-----------------------------------------------------------------------

	private void SetupFragments()
	{
		// Get all fragments by category.
		m_FragmentItems = GSItem.ByCategoryId(29);

		// Setup the dropdown options (fragments).
		List<Dropdown.OptionData> fragmentNames = new List<Dropdown.OptionData>();
		for (int i = 0; i < m_FragmentItems.Count; i++)
		{
			fragmentNames.Add(new Dropdown.OptionData(m_FragmentItems[i].localizedDisplayName));
		}
		// The options list is replaced outright, so re-running setup would not stack duplicate
		// entries.
		m_FragmentsDropdown.options.Clear();
		m_FragmentsDropdown.options = fragmentNames;
		// Setting the value to 0 assumes the category is non-empty; with no items,
		// UpdateCurrentFragmentText(0) and the per-item handlers index past the end of the list.
		m_FragmentsDropdown.value = 0;

		// Add button callbacks.
		m_AddSelectedFragmentButton.onClick.AddListener(() =>
		{
			OnAddSelectedFragmentButtonClicked();
		});

		m_AddAllFragmentsButton.onClick.AddListener(() =>
		{
			OnAddAllFragmentsButtonClicked();
		});

		m_EmptySelectedFragmentButton.onClick.AddListener(() =>
		{
			OnEmptySelectedFragmentButtonClicked();
		});

		m_EmptyAllFragmentsButton.onClick.AddListener(() =>
		{
			OnEmptyAllFragmentsButtonClicked();
		});

		// Add dropdown callback.
		m_FragmentsDropdown.onValueChanged.AddListener((value) =>
		{
			OnFragmentDropdownValueChanged(value);
		});

		// Update the text display.
		UpdateCurrentFragmentText(0);
	}

	//-----------------------------------------------------------------------

	private void OnFragmentDropdownValueChanged(int index)
	{
		// Update the display.
		UpdateCurrentFragmentText(index);
	}

	//-----------------------------------------------------------------------

	private void OnAddSelectedFragmentButtonClicked()
	{
		// Can't add while waiting for a response.
		if (m_WaitingForResponse == true)
		{
			return;
		}

		// Get the quantity from the input field.
		int count = 0;
		// Unparseable text leaves count at 0 and the request is skipped. A negative number is sent
		// as is, so typing -5 removes five.
		int.TryParse(m_FragmentsInput.text, out count);
		if (count == 0)
		{
			// Do nothing.
			return;
		}

		// Get the selected item id.
		int itemId = m_FragmentItems[m_FragmentsDropdown.value].ID;

		// Create an AddItemObj for the selected fragment.
		List<ServerManager.AddItemObj> items = new List<ServerManager.AddItemObj>()
		{
			new ServerManager.AddItemObj(itemId, count)
		};

		// Add the items.
		AddItems(items);
	}

	//-----------------------------------------------------------------------

	private void OnAddAllFragmentsButtonClicked()
	{
		// Can't add while waiting for a response.
		if (m_WaitingForResponse == true)
		{
			return;
		}

		// Get the quantity from the input field.
		int count = 0;
		int.TryParse(m_FragmentsInput.text, out count);
		if (count == 0)
		{
			// Do nothing.
			return;
		}

		// Create an AddItemObj for each of the fragment items.
		List<ServerManager.AddItemObj> items = new List<ServerManager.AddItemObj>(m_FragmentItems.Count);
		// Every fragment gets the same quantity; for example, 10 over 12 fragments sends 12
		// entries of +10.
		for (int i = 0; i < m_FragmentItems.Count; i++)
		{
			items.Add(new ServerManager.AddItemObj(m_FragmentItems[i].ID, count));
		}

		// Add the items.
		AddItems(items);
	}

	//-----------------------------------------------------------------------

	private void OnEmptySelectedFragmentButtonClicked()
	{
		// Can't add while waiting for a response.
		if (m_WaitingForResponse == true)
		{
			return;
		}

		int count = 0;
		int itemId = m_FragmentItems[m_FragmentsDropdown.value].ID;

		// Get the count of the currently selected fragment.
		BlitzHelper.currentUser.items.TryGetValue(itemId, out count);

		if (count == 0)
		{
			// Do nothing.
			return;
		}

		// Create an AddItemObj for the selected fragment.
		List<ServerManager.AddItemObj> items = new List<ServerManager.AddItemObj>()
		{
			// (-) count because we want to clear the user's current count of it.
			new ServerManager.AddItemObj(itemId, -count)
		};

		// Add the items.
		AddItems(items);
	}

	//-----------------------------------------------------------------------

	private void OnEmptyAllFragmentsButtonClicked()
	{
		// Can't add while waiting for a response.
		if (m_WaitingForResponse == true)
		{
			return;
		}

		// Create an AddItemObj for each of the fragment items.
		List<ServerManager.AddItemObj> items = new List<ServerManager.AddItemObj>(m_FragmentItems.Count);
		for (int i = 0; i < m_FragmentItems.Count; i++)
		{
			int count = 0;
			int itemId = m_FragmentItems[i].ID;

			// Get the user's current count of this fragment.
			BlitzHelper.currentUser.items.TryGetValue(itemId, out count);

			// Only fragments with a nonzero count are listed; items the user does not hold are not
			// sent.
			if (count == 0)
			{
				// Do nothing.
				continue;
			}

			// (-) count because we want to clear the user's current count of it.
			items.Add(new ServerManager.AddItemObj(itemId, -count));
		}

		// Unlike the single-item path, this still sends a request when the list is empty, so the
		// controls lock until a response comes back.
		AddItems(items);
	}

	//-----------------------------------------------------------------------

	private void UpdateCurrentFragmentText(int index)
	{
		int count = 0;
		int itemId = m_FragmentItems[index].ID;

		// Get the count of the currently selected fragment.
		BlitzHelper.currentUser.items.TryGetValue(itemId, out count);

		m_CurrentFragmentsText.text = string.Format("Quantity: {0}", count);
	}

	//-----------------------------------------------------------------------

	private void SetupEssences()
	{
		// Get all essences by category.
		m_EssenceItems = GSItem.ByCategoryId(30);

		// Setup the dropdown options.
		List<Dropdown.OptionData> essenceNames = new List<Dropdown.OptionData>();
		for (int i = 0; i < m_EssenceItems.Count; i++)
		{
			essenceNames.Add(new Dropdown.OptionData(m_EssenceItems[i].localizedDisplayName));
		}
		m_EssencesDropdown.options.Clear();
		m_EssencesDropdown.options = essenceNames;
		m_EssencesDropdown.value = 0;

		// Add button callbacks.
		m_AddSelectedEssenceButton.onClick.AddListener(() =>
		{
			OnAddSelectedEssenceButtonClicked();
		});

		m_AddAllEssencesButton.onClick.AddListener(() =>
		{
			OnAddAllEssencesButtonClicked();
		});

		m_EmptySelectedEssenceButton.onClick.AddListener(() =>
		{
			OnEmptySelectedEssenceButtonClicked();
		});

		m_EmptyAllEssencesButton.onClick.AddListener(() =>
		{
			OnEmptyAllEssencesButtonClicked();
		});

		// Add dropdown callback.
		m_EssencesDropdown.onValueChanged.AddListener((value) =>
		{
			OnEssenceDropdownValueChanged(value);
		});

		// Update the text display.
		UpdateCurrentEssenceText(0);
	}

	//-----------------------------------------------------------------------

	private void OnEssenceDropdownValueChanged(int index)
	{
		// Update the display.
		UpdateCurrentEssenceText(index);
	}

	//-----------------------------------------------------------------------

	private void OnAddSelectedEssenceButtonClicked()
	{
		// Can't add while waiting for a response.
		if (m_WaitingForResponse == true)
		{
			return;
		}

		// Get the quantity from the input field.
		int count = 0;
		int.TryParse(m_EssencesInput.text, out count);
		if (count == 0)
		{
			// Do nothing.
			return;
		}

		// Get the selected item id.
		int itemId = m_EssenceItems[m_EssencesDropdown.value].ID;

		// Create an AddItemObj for the selected essence.
		List<ServerManager.AddItemObj> items = new List<ServerManager.AddItemObj>()
		{
			new ServerManager.AddItemObj(itemId, count)
		};

		// Add the items.
		AddItems(items);
	}

	//-----------------------------------------------------------------------

	private void OnAddAllEssencesButtonClicked()
	{
		// Can't add while waiting for a response.
		if (m_WaitingForResponse == true)
		{
			return;
		}

		// Get the quantity from the input field.
		int count = 0;
		int.TryParse(m_EssencesInput.text, out count);
		if (count == 0)
		{
			// Do nothing.
			return;
		}

		// Create an AddItemObj for each of the essence items.
		List<ServerManager.AddItemObj> items = new List<ServerManager.AddItemObj>(m_EssenceItems.Count);
		for (int i = 0; i < m_EssenceItems.Count; i++)
		{
			items.Add(new ServerManager.AddItemObj(m_EssenceItems[i].ID, count));
		}

		// Add the items.
		AddItems(items);
	}

	//-----------------------------------------------------------------------

	private void OnEmptySelectedEssenceButtonClicked()
	{
		// Can't add while waiting for a response.
		if (m_WaitingForResponse == true)
		{
			return;
		}

		int count = 0;
		int itemId = m_EssenceItems[m_EssencesDropdown.value].ID;

		// Get the count of the currently selected essence.
		BlitzHelper.currentUser.items.TryGetValue(itemId, out count);

		if (count == 0)
		{
			// Do nothing.
			return;
		}

		// Create an AddItemObj for the selected essence.
		List<ServerManager.AddItemObj> items = new List<ServerManager.AddItemObj>()
		{
			// (-) count because we want to clear the user's current count of it.
			new ServerManager.AddItemObj(itemId, -count)
		};

		// Add the items.
		AddItems(items);
	}

	//-----------------------------------------------------------------------

	private void OnEmptyAllEssencesButtonClicked()
	{
		// Can't add while waiting for a response.
		if (m_WaitingForResponse == true)
		{
			return;
		}

		// Create an AddItemObj for each of the essence items.
		List<ServerManager.AddItemObj> items = new List<ServerManager.AddItemObj>(m_EssenceItems.Count);
		for (int i = 0; i < m_EssenceItems.Count; i++)
		{
			int count = 0;
			int itemId = m_EssenceItems[i].ID;

			// Get the user's current count of this essence.
			BlitzHelper.currentUser.items.TryGetValue(itemId, out count);

			if (count == 0)
			{
				// Do nothing.
				continue;
			}

			// (-) count because we want to clear the user's current count of it.
			items.Add(new ServerManager.AddItemObj(itemId, -count));
		}

		// As with fragments, an empty list is still sent and the menu waits for its response.
		AddItems(items);
	}

	//-----------------------------------------------------------------------

	private void UpdateCurrentEssenceText(int index)
	{
		int count = 0;
		int itemId = m_EssenceItems[index].ID;

		// Get the count of the currently selected essence.
		BlitzHelper.currentUser.items.TryGetValue(itemId, out count);

		m_CurrentEssencesText.text = string.Format("Quantity: {0}", count);
	}

	//-----------------------------------------------------------------------

	private void SetupForgeDust()
	{
		m_AddForgeDustButton.onClick.AddListener(() =>
		{
			OnAddForgeDustButtonClicked();
		});

		m_EmptyForgeDustButton.onClick.AddListener(() =>
		{
			OnEmptyForgeDustButtonClicked();
		});

		UpdateForgeDustText();
	}

	//-----------------------------------------------------------------------

	private void OnAddForgeDustButtonClicked()
	{
		// Can't add while waiting for a response.
		if (m_WaitingForResponse == true)
		{
			return;
		}

		// Get the quantity from the input field.
		int count = 0;
		// Unparseable input gives 0 and nothing is sent; negative input subtracts dust.
		int.TryParse(m_ForgeDustInput.text, out count);
		if (count == 0)
		{
			// Do nothing.
			return;
		}

		// Create an AddItemObj for the forge dust.
		List<ServerManager.AddItemObj> items = new List<ServerManager.AddItemObj>()
		{
			new ServerManager.AddItemObj(FORGE_DUST_ID, count)
		};

		// Add the items.
		AddItems(items);
	}

	//-----------------------------------------------------------------------

	private void OnEmptyForgeDustButtonClicked()
	{
		// Can't add while waiting for a response.
		if (m_WaitingForResponse == true)
		{
			return;
		}

		int count = 0;

		// Get the user's current count of forge dust.
		BlitzHelper.currentUser.items.TryGetValue(FORGE_DUST_ID, out count);

		// No request is sent when the local count is already zero, so the controls are never
		// locked for nothing.
		if (count == 0)
		{
			// Do nothing.
			return;
		}

		// Create an AddItemObj for the forge dust.
		List<ServerManager.AddItemObj> items = new List<ServerManager.AddItemObj>()
		{
			// (-) count because we want to clear the user's current count of it.
			new ServerManager.AddItemObj(FORGE_DUST_ID, -count)
		};

		// Add the items.
		AddItems(items);
	}

	//-----------------------------------------------------------------------

	private void UpdateForgeDustText()
	{
		int count = 0;

		// Get the user's current count of forge dust.
		BlitzHelper.currentUser.items.TryGetValue(FORGE_DUST_ID, out count);

		m_CurrentForgeDustText.text = string.Format("Quantity: {0}", count);
	}
}
