/*
 * Dev menu for granting items and currency, split into an items panel and a currency panel that
 * the two navigation buttons toggle. On the first enable, Init wires every listener and fills the
 * scroll box with every static item; later enables only refresh the totals and subscribe to
 * currency updates. Item grants go to the server as one id and count taken from the input fields,
 * while the search box filters the list by name. Coin and crown grants use a typed amount or a
 * preset button, all funnelled through AddCurrency, and the displayed totals refresh from the
 * currency-update event rather than from a server reply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class menu_DevItemsAndCurrency : GameMenu
{
	[Serializable]
	private class CurrencyButton
	{
		/// <summary>
		/// Each entry pairs a preset button with the amount it grants; the amount defaults to 100
		/// unless set in the inspector.
		/// </summary>
		[SerializeField] private Button m_Button;
		[SerializeField] private int m_Quantity = 100;

		//------------------------------------------------------------

		public Button Button
		{
			get
			{
				return m_Button;
			}
		}

		public int Quantity
		{
			get
			{
				return m_Quantity;
			}
		}
	}

	/// <summary>
	/// Currency type codes passed both to the server messages and to CurrencyManager.getCurrency,
	/// so each side must use the same code for the same currency.
	/// </summary>
	private const int COINS = 2;
	private const int CROWNS = 1;

	// Navigaton cells.
	[Header("Navigation")]
	[SerializeField] private Button m_ItemsButton;
	[SerializeField] private Button m_CurrencyButton;
	[SerializeField] private GameObject m_ItemsPanel;
	[SerializeField] private GameObject m_CurrencyPanel;

	// Items cells.
	[Header("Items")]
	[SerializeField] private InputField m_ItemSearchInput;
	[SerializeField] private Button m_ItemClearSearchButton;
	[SerializeField] private InputField m_ItemIdInput;
	[SerializeField] private InputField m_ItemQuantityInput;
	[SerializeField] private Button m_AddItemButton;
	[SerializeField] private ScrollBox2 m_ItemScrollBox;
	[SerializeField] private GameObject m_ItemPrefab;

	// Coins cells.
	[Header("Coins")]
	[SerializeField] private InputField m_CoinsInput;
	[SerializeField] private Button m_AddCoinsButton;
	[SerializeField] private Button m_ClearCoinsButton;
	[SerializeField] private Text m_CoinsQuantityText;
	[SerializeField] private CurrencyButton[] m_CoinsButtons;

	// Crowns cells.
	[Header("Crowns")]
	[SerializeField] private InputField m_CrownsInput;
	[SerializeField] private Button m_AddCrownsButton;
	[SerializeField] private Button m_ClearCrownsButton;
	[SerializeField] private Text m_CrownsQuantityText;
	[SerializeField] private CurrencyButton[] m_CrownsButtons;

	private bool m_Initialized = false;

	//---------------------GameMenu---------------------------------

	protected override void OnEnable()
	{
		base.OnEnable();

		Init();

		// Runs on every enable, unlike Init, so totals changed while the menu was hidden are shown
		// at once.
		UpdateCurrencyText();

		// Paired with the removal in OnDisable so there is at most one subscription while enabled
		// and none once the menu is hidden.
		CurrencyManager.OnCurrencyUpdate += OnCurrencyUpdated;
	}

	//-----------------------------------------------------------

	protected override void OnDisable()
	{
		base.OnDisable();

		CurrencyManager.OnCurrencyUpdate -= OnCurrencyUpdated;
	}

	//----------------------------------------------------------

	private void Init()
	{
		// Without this guard each re-enable would add another copy of every listener, and one
		// click would send several requests.
		if (m_Initialized)
		{
			return;
		}

		SetupItems();
		SetupCoins();
		SetupCrowns();

		m_Initialized = true;
	}

	//------------------------------Items-----------------------------------

	private void SetupItems()
	{
		// Cell callbacks.
		m_ItemsButton.onClick.AddListener(() =>
		{
			OnItemsButtonClicked();
		});

		m_CurrencyButton.onClick.AddListener(() =>
		{
			OnCurrencyButtonClicked();
		});

		// Populate items list.
		List<DevItemScrollBox2DataSource> data = new List<DevItemScrollBox2DataSource>(GSStaticData<GSItem>.data.Count);
		// Rows alternate starting from false, so items A, B, C get false, true, false.
		bool alternateColor = false;
		foreach (var kvp in GSStaticData<GSItem>.data)
		{
			data.Add(new DevItemScrollBox2DataSource(kvp.Value, alternateColor));
			alternateColor = !alternateColor;
		}

		m_ItemScrollBox.AddItems(data, m_ItemPrefab, false);

		// The template is deactivated after it has been handed to the scroll box, so the template
		// object itself stays hidden in the panel.
		m_ItemPrefab.SetActive(false);

		// Search button callback.
		m_ItemClearSearchButton.onClick.AddListener(() =>
		{
			OnClearItemSearchButtonClicked();
		});

		// Search input callback.
		m_ItemSearchInput.onValueChanged.AddListener((value) =>
		{
			OnItemSearchInputValueChanged(value);
		});

		// Add items callback.
		m_AddItemButton.onClick.AddListener(() =>
		{
			OnAddItemButtonClicked();
		});

		// Init the items panel.
		OnItemsButtonClicked();
	}

	//-----------------------------------------------------------

	private void OnItemsButtonClicked()
	{
		// The two panels are mutually exclusive; each button shows its own panel and hides the
		// other.
		m_ItemsPanel.SetActive(true);
		m_CurrencyPanel.SetActive(false);
	}

	//-----------------------------------------------------------

	private void OnCurrencyButtonClicked()
	{
		m_CurrencyPanel.SetActive(true);
		m_ItemsPanel.SetActive(false);
	}

	//-----------------------------------------------------------

	private void OnClearItemSearchButtonClicked()
	{
		// Setting the text raises the field's value-changed event, which runs
		// UpdateItemSearchFilter and so clears the filter.
		m_ItemSearchInput.text = string.Empty;
	}

	//-----------------------------------------------------------

	private void OnItemSearchInputValueChanged(string value)
	{
		UpdateItemSearchFilter();
	}

	//-----------------------------------------------------------

	private void OnAddItemButtonClicked()
	{
		// Get the item id from the input field.
		int id = 0;
		// TryParse leaves 0 on failure, so both "abc" and "0" stop here; negative ids and counts
		// are still sent.
		int.TryParse(m_ItemIdInput.text, out id);
		if (id == 0)
		{
			return;
		}

		// Get the quantity from the input field.
		int count = 0;
		int.TryParse(m_ItemQuantityInput.text, out count);
		if (count == 0)
		{
			return;
		}

		// Add the items to the server.
		ServerManager.Instance.SendMSG_addItem(id, count, false, OnItemsAdded);
	}

	//-----------------------------------------------------------

	private void UpdateItemSearchFilter()
	{
		// Empty search clears the filter instead of applying it, so items with neither a name nor
		// a name_id still show.
		if (string.IsNullOrEmpty(m_ItemSearchInput.text) == true)
		{
			m_ItemScrollBox.ClearFilter();
		}
		else
		{
			m_ItemScrollBox.ApplyFilter(ItemSearchFilter);
		}
	}

	//-----------------------------------------------------------

	private bool ItemSearchFilter(ScrollBox2DataSource data)
	{
		// Rows that are not dev item rows, or have no item, are always filtered out.
		DevItemScrollBox2DataSource dvData = data as DevItemScrollBox2DataSource;
		if (dvData == null || dvData.Item == null)
		{
			return false;
		}

		// Matching is a case-insensitive substring test: search "SWO" against name "Iron Sword"
		// compares "iron sword" with "swo" and matches. name_id is tried only when name is empty,
		// so a named item is never matched by its name_id.
		if (string.IsNullOrEmpty(dvData.Item.name) == false)
		{
			return dvData.Item.name.ToLower().Contains(m_ItemSearchInput.text.ToLower());
		}
		else if (string.IsNullOrEmpty(dvData.Item.name_id) == false)
		{
			return dvData.Item.name_id.ToLower().Contains(m_ItemSearchInput.text.ToLower());
		}

		return false;
	}

	//-----------------------------------------------------------

	private void OnItemsAdded(ServerObjects.ServerObj_Response response)
	{
		// Nothing for now.
	}

	//------------------------------Coins-----------------------------------

	private void SetupCoins()
	{
		// Button callbacks.
		m_AddCoinsButton.onClick.AddListener(() =>
		{
			OnAddCoinsButtonClicked();
		});

		m_ClearCoinsButton.onClick.AddListener(() =>
		{
			OnClearCoinsButtonClicked();
		});

		// Preset buttons.
		for (int i = 0; i < m_CoinsButtons.Length; i++)
		{
			// Copying into a local gives each lambda its own button; capturing i would leave every
			// listener reading the loop's final value.
			Button currentButton = m_CoinsButtons[i].Button;
			if (currentButton == null)
			{
				continue;
			}

			currentButton.onClick.AddListener(() =>
			{
				OnAddCoinsQuantityButtonClicked(currentButton);
			});
		}
	}

	//-----------------------------------------------------------

	private void OnAddCoinsButtonClicked()
	{
		// Get the quantity from the input field.
		int count = 0;
		// Unparsable text leaves count at 0, which AddCurrency drops; negative amounts pass
		// through.
		int.TryParse(m_CoinsInput.text, out count);

		AddCurrency(COINS, count);
	}

	//-----------------------------------------------------------

	private void OnClearCoinsButtonClicked()
	{
		// Emptying is sent straight to the server with no check of the current total.
		ServerManager.Instance.SendMSG_dev_emptyCurrency(COINS);
	}

	//-----------------------------------------------------------

	private void OnAddCoinsQuantityButtonClicked(Button button)
	{
		if (button == null)
		{
			return;
		}

		// If no entry matches, quantity stays 0 and AddCurrency sends nothing; if several entries
		// share the button, the last match wins.
		int quantity = 0;
		for (int i = 0; i < m_CoinsButtons.Length; i++)
		{
			if (m_CoinsButtons[i].Button == null)
			{
				continue;
			}

			if (m_CoinsButtons[i].Button == button)
			{
				quantity = m_CoinsButtons[i].Quantity;
			}
		}

		AddCurrency(COINS, quantity);
	}

	//------------------------------Crowns-----------------------------------

	private void SetupCrowns()
	{
		// Button callbacks.
		m_AddCrownsButton.onClick.AddListener(() =>
		{
			OnAddCrownsButtonClicked();
		});

		m_ClearCrownsButton.onClick.AddListener(() =>
		{
			OnClearCrownsButtonClicked();
		});

		// Preset buttons.
		for (int i = 0; i < m_CrownsButtons.Length; i++)
		{
			Button currentButton = m_CrownsButtons[i].Button;
			if (currentButton == null)
			{
				continue;
			}

			currentButton.onClick.AddListener(() =>
			{
				OnAddCrownsQuantityButtonClicked(currentButton);
			});
		}
	}

	//-----------------------------------------------------------

	private void OnAddCrownsButtonClicked()
	{
		// Get the quantity from the input field.
		int count = 0;
		int.TryParse(m_CrownsInput.text, out count);

		AddCurrency(CROWNS, count);
	}

	//-----------------------------------------------------------

	private void OnClearCrownsButtonClicked()
	{
		ServerManager.Instance.SendMSG_dev_emptyCurrency(CROWNS);
	}

	//-----------------------------------------------------------

	private void OnAddCrownsQuantityButtonClicked(Button button)
	{
		if (button == null)
		{
			return;
		}

		int quantity = 0;
		for (int i = 0; i < m_CrownsButtons.Length; i++)
		{
			if (m_CrownsButtons[i].Button == null)
			{
				continue;
			}

			if (m_CrownsButtons[i].Button == button)
			{
				quantity = m_CrownsButtons[i].Quantity;
			}
		}

		AddCurrency(CROWNS, quantity);
	}

	//------------------------------------------------------

	private void AddCurrency(int currencyType, int quantity)
	{
		// Zero is the only amount filtered here; every add path, typed or preset, relies on this
		// check.
		if (quantity == 0)
		{
			return;
		}

		ServerManager.Instance.SendMSG_dev_addCurrency(currencyType, quantity);
	}

	//-----------------------------------------------------------

	private void OnCurrencyUpdated(long crownChange, long coinChange, string source)
	{
		// The change amounts and source are ignored; both totals are simply read again.
		UpdateCurrencyText();
	}

	//-----------------------------------------------------------

	private void UpdateCurrencyText()
	{
		// Both labels show the stored totals, e.g. "Quantity: 250", not the last change.
		m_CoinsQuantityText.text = string.Format("Quantity: {0}", CurrencyManager.getCurrency(COINS).ToString());
		m_CrownsQuantityText.text = string.Format("Quantity: {0}", CurrencyManager.getCurrency(CROWNS).ToString());
	}
}
