using System;
using System.Collections.Generic;
using UnityEngine;

// The intro tutorial's scene parts (the overlay, the prefab screen, the background and the tutorial
// camera), the scene camera it turns off, and the run's state: whether it has started, the saved
// progress and checkpoint, the UI states to turn off after the step, the fade still to come, whether
// the step was skipped, and what runs when the tutorial ends.
public partial class IntroTutorialManager
{
	public IntroTutorialOverlay overlay;
	public TutorialPrefabScreen tutorialPrefabScreen;
	public GameObject background;
	public Camera introTutorialCamera;

	public Action actionOnTutEnd;

	private Camera sceneCam;
	private VillageManager village;
	private bool initialized;
	private int savedIntroProgress;
	private bool inCheckpoint;
	private List<UITutorialType> stepUIStatesToDisable = new List<UITutorialType>();
	private bool shouldFadeIn;
	private float queuedFadeInDuration;
	private bool m_wasStepSkipped;
	private bool skipClicked;
	private string debugMostRecentStep;
}
