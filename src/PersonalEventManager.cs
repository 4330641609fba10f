/*
 * Creates one persistent component when the game loads. Once the village reports ready, it listens
 * for battle results, newly added units and shop purchases. Each handler looks for personal events
 * whose trigger matches that action and asks the server for the matching event's schedule.
 * Returned schedules are written into the shared GSSchedule static data. Only one request runs at
 * a time, and triggers that arrive while it is pending are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;

public partial class PersonalEventManager : MonoBehaviour {

	public static PersonalEventManager Instance { get; private set; }

	/// <summary>
	/// Runs when the game loads, so an instance exists before scene code runs. It is skipped if
	/// Awake has already set Instance.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void Initialize() {

		if (Instance == null) {
			GameObject gameObject = new GameObject(nameof(PersonalEventManager), typeof(PersonalEventManager));
			DontDestroyOnLoad(gameObject);
			Instance = gameObject.GetComponent<PersonalEventManager>();
		}
	}

	private void Awake() {

		// Whichever component wakes last becomes the static reference.
		Instance = this;
	}

	private IEnumerator Start() {

		// Handlers are attached only after the village is ready, so game actions before that point
		// trigger nothing.
		yield return new WaitUntil(() => {

			return VillageManager.Instance != null && VillageManager.Instance.IsReady();
		});

		// Removing the handler before adding it keeps exactly one subscription for this handler if
		// Start runs again.
		BattleManager.onBattleOver -= OnBattleOver;
		BattleManager.onBattleOver += OnBattleOver;

		UnitManager.OnNewUnitsAdded -= OnNewUnitsAdded;
		UnitManager.OnNewUnitsAdded += OnNewUnitsAdded;

		ShopPurchaseManager.OnPurchase -= OnPurchase;
		ShopPurchaseManager.OnPurchase += OnPurchase;
	}

	private void OnDestroy() {

		BattleManager.onBattleOver -= OnBattleOver;
		UnitManager.OnNewUnitsAdded -= OnNewUnitsAdded;
		ShopPurchaseManager.OnPurchase -= OnPurchase;
	}

	private void OnBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies) {

		// The battle record comes from the battle ID that was set up for this fight. If no record
		// is found, nothing happens.
		DB.BattleDB.BattleDBItem battleDBItem = DB.BattleDB.GetBattleByID(BattleInitData.GetBattleID());
		if (battleDBItem == null)
			return;

		GSPersonalEvent[] events = GSPersonalEvent.ByCondition(GSPersonalEvent.ConditionTrigger.CompleteBattle);
		for (int i = 0; i < events.Length; i++) {

			if (battleDBItem.winKey == events[i].KeyID) {

				// The schedule request waits until the battle UI has received the server's
				// battle-over response.
				GetPersonalEvents(events[i], () => {

					return BattleUIManager.Instance() != null && BattleUIManager.Instance().BattleOverResponseReceived;
				});

				break;
			}
		}
	}

	private void OnNewUnitsAdded(Character[] newUnits, string source) {

		if (newUnits == null)
			return;

		GSPersonalEvent[] events = GSPersonalEvent.ByCondition(GSPersonalEvent.ConditionTrigger.CollectHero);
		for (int i = 0; i < events.Length; i++) {

			// For each event, one matching unit is enough. The inner break moves on to the next
			// event, so several events can match, but GetPersonalEvents drops every request after
			// the first while one is pending.
			for (int j = 0; j < newUnits.Length; j++) {

				if (events[i].ClassID == newUnits[j].classID) {

					GetPersonalEvents(events[i], null);
					break;
				}
			}
		}
	}

	private void OnPurchase(GSStoreItems item) {

		if (item == null)
			return;

		GSPersonalEvent[] events = GSPersonalEvent.ByCondition(GSPersonalEvent.ConditionTrigger.PurchasePack);
		for (int i = 0; i < events.Length; i++) {

			if (events[i].CraftingID == item.craftingID) {

				GetPersonalEvents(events[i], null);
				break;
			}
		}
	}

	private void GetPersonalEvents(GSPersonalEvent eventData, Func<bool> waitFunction) {

		// While a request is in flight, later triggers are ignored and not queued.
		if (m_GettingEvents)
			return;

		m_GettingEvents = true;
		StartCoroutine(GetPersonalEventsCoroutine(eventData, waitFunction));
	}

	private IEnumerator GetPersonalEventsCoroutine(GSPersonalEvent eventData, Func<bool> waitFunction) {

		if (waitFunction != null)
			yield return new WaitUntil(waitFunction);

		ServerManager.Instance.SendMSG_GetPersonalEventSchedule(eventData.id, response => {

			// The flag is cleared before the response is checked, so a failed or empty reply still
			// allows later requests.
			m_GettingEvents = false;

			if (response == null || !response.success || response.personalEventSchedule == null)
				return;

			// Each returned schedule replaces or adds the entry under its key.
			foreach (KeyValuePair<string, GSSchedule> kvp in response.personalEventSchedule)
				GSStaticData<GSSchedule>.data[kvp.Key] = kvp.Value;
		});
	}
}
