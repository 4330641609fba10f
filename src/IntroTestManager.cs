/*
 * Test scene that builds one button per configured boss intro. Clicking a button loads that
 * intro's map, boss and test characters, then plays the intro with the camera snapped to the map's
 * configured view. Reset tears down what LoadIntro created and brings the button panel back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;
using UnityEngine.UI;

public partial class IntroTestManager : MonoBehaviour
{

	[Serializable]
	public partial class IntroTest : TestEnvironment
	{


	}

	public void Reset()
	{
		// Stopping coroutines first keeps a running PlayIntro from touching the map after it is
		// destroyed.
		StopAllCoroutines();
		if (m_Map != null)
		{
			Destroy(m_Map.gameObject);
		}

		if (m_Boss != null)
		{
			Destroy(m_Boss.gameObject);
		}

		// Every CharacterMovementController in the scene is destroyed, not only those this manager
		// placed.
		CharacterMovementController[] characters = FindObjectsOfType<CharacterMovementController>();
		foreach (CharacterMovementController character in characters)
		{
			Destroy(character.gameObject);
		}

		m_TestButtonSample.transform.parent.gameObject.SetActive(true);
		IntroManager.Get().m_BattleHUD.SetActive(false);
	}

	private void Awake()
	{

		for (int i = 0; i < m_TestIntros.Length; i++)
		{
			// The loop variable is copied so each listener keeps its own index instead of the
			// final value of i.
			int index = i;
			Button newButton = Instantiate(m_TestButtonSample).GetComponent<Button>();
			newButton.GetComponent<RectTransform>().SetParent(m_TestButtonSample.transform.parent, false);
			newButton.GetComponentInChildren<Text>().text = m_TestIntros[index].m_BossPrefab.name;

			newButton.onClick.AddListener(() =>
			{
				TestIntro(index);
			});
			newButton.gameObject.SetActive(true);

		}

		Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.TEST, string.Empty);
	}

	private void TestIntro(int index)
	{
		IntroManager.Get().m_BattleHUD.SetActive(true);
		m_TestButtonSample.transform.parent.gameObject.SetActive(false);
		LoadIntro(index);
	}

	private void LoadIntro(int index)
	{
		IntroManager.Get().m_IntroTestPrefab = m_TestIntros[index].m_IntroControllerPrefab;
		GameObject mapPrefab = TestEnvironment.LoadPrefab(m_TestIntros[index].m_MapBundlePath, m_TestIntros[index].m_MapPrefabName);
		// On a failed load the buttons stay hidden and the HUD stays shown, because TestIntro
		// already switched them.
		if (mapPrefab == null)
		{
			return;
		}

		m_Map = Instantiate(mapPrefab).GetComponent<RailManager>();
		m_Boss = Instantiate(m_TestIntros[index].m_BossPrefab);
		m_Boss.GetComponent<BattleChar>().flip();
		IntroManager.Get().m_Boss = m_Boss;

		// The boss takes slot 0 on its side, and the test characters fill player slots 0, 1, 2… in
		// array order.
		int position = 0;

		m_Map.AddOpponentBoss(2, m_Boss.transform, position);

		foreach (GameObject character in m_TestCharacters)
		{

			m_Map.AddPlayerCharacter(character.transform, position);

			position++;

		}

		m_Map.SetupBossIntro();
		StartCoroutine(PlayIntro());
	}

	/// <summary>
	/// Both offsets are rotated into the waypoint's frame and added to its position. The camera
	/// sits at the position point and faces the look point. For example, with the waypoint at the
	/// origin, no rotation, position offset (0,2,-5) and look offset (0,1,0), the camera sits at
	/// (0,2,-5) and looks along (0,-1,5) normalized.
	/// </summary>
	private SimpleTransform CalculateCameraOrientation(SimpleTransform waypointOrientation, Vector3 cameraPositionOffset, Vector3 cameraLookPointOffset)
	{		
		Vector3 lookDirection = waypointOrientation.GetPosition() +
								waypointOrientation.GetRotation() * cameraLookPointOffset;

		Vector3 cameraDirection = waypointOrientation.GetPosition() +
								  waypointOrientation.GetRotation() * cameraPositionOffset;

		Vector3 cameraLookDirection = (lookDirection - cameraDirection).normalized;
		{
			SimpleTransform worldCameraTransform = new SimpleTransform(cameraDirection, Quaternion.LookRotation(cameraLookDirection));
			return worldCameraTransform;
		}
	}

	private IEnumerator PlayIntro()
	{
		// Two frames pass before the player controller orientation is read, so the freshly
		// instantiated map and characters have run first.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		SimpleTransform waypointOrientation = m_Map.GetCurrentPlayerControllerOrientation();
		CameraOrientation2 cameraOrientation = m_Map.m_RailMovementSettings.FindCameraOrientation(m_Map.GetMapID());
		SimpleTransform worldCameraOrientation = CalculateCameraOrientation(waypointOrientation, cameraOrientation.m_CameraPositionOffset, cameraOrientation.m_CameraLookPointOffset);

		// A zero duration makes the camera and FOV jump straight to the target.
		CameraMovementController.Get().StartTransition(worldCameraOrientation, 0.0f);
		CameraMovementController.Get().BlendFOV(cameraOrientation.m_FieldOfView, 0.0f);

		// The base time scale stays at 8 while the two movement waits run, then returns to 1.
		Core.TimeScaleManager.SetBaseTimeScale(8.0f);
		yield return new WaitForSeconds(m_Map.StartPlayerMovement() + 0.1f);
		yield return new WaitForSeconds(m_Map.StartPlayerMovement() / 2.0f);
		Core.TimeScaleManager.SetBaseTimeScale(1.0f);
	}
}
