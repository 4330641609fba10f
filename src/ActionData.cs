/*
 * Cue lists for one action, kept as a ScriptableObject asset. Each StateData names an animator
 * state and holds arrays of sound, effect, time-scale and camera-shake cues, each with a trigger
 * time. GetStateNameHash gives the hash to match that state against the animator.
 */
using System;
using UnityEngine;

// What an action plays while its animator is in each state: sounds, spawned effects, time scale
// changes and camera shakes, each at its trigger time.
public class ActionData : ScriptableObject
{
	[Serializable]
	public class StateData
	{
		public string m_StateName;
		public SoundData[] m_ActionSoundData = new SoundData[0];
		public EffectData[] m_ActionEffectData = new EffectData[0];
		public TimeScaleData[] m_ActionTimeScaleData = new TimeScaleData[0];
		public CameraShakeData[] m_ActionCameraShakeData = new CameraShakeData[0];

		private int m_StateNameHash;
		private string m_HashedName;

		/// <summary>
		/// Hashes the name with Animator.StringToHash and caches it, rehashing only when
		/// m_StateName differs from the name last hashed. A state renamed in the editor is picked
		/// up on the next call. On the first call m_HashedName is null, so a non-null name is
		/// hashed then.
		/// </summary>
		public int GetStateNameHash()
		{
			if (m_HashedName != m_StateName)
			{
				m_HashedName = m_StateName;
				m_StateNameHash = Animator.StringToHash(m_StateName);
			}
			return m_StateNameHash;
		}
	}

	[Serializable]
	public class SoundData
	{
		public float m_TriggerTime;
		public bool m_UseAnimatorTime;
		public string m_AudioEvent;
		public float m_Probability = 1f;
		public bool m_AppendGroundType;
		public bool m_Loop;
		public float m_LoopFadeInTime;
		public float m_LoopFadeOutTime;
	}

	[Serializable]
	public class EffectData
	{
		public float m_TriggerTime;
		public GameObject[] m_EffectVariantPrefabs = new GameObject[0];
		public bool m_SequentialVariants;
		public bool m_SpawnOnTarget;
		public string m_SpawnLocatorName = string.Empty;
		public bool m_SpawnAsChild;
		public bool m_Loop;
		public float m_LifeTime;
		public float m_CustomCleanUpDelay;
	}

	[Serializable]
	public class TimeScaleData
	{
		public float m_TriggerTime;
		public float m_Duration;
		public float m_TimeScale = 1f;
		public AnimationCurve m_FadeCurve;
	}

	[Serializable]
	public class CameraShakeData
	{
		public float m_TriggerTime;
		public float m_Strength;
		public float m_Duration;
	}

	public StateData[] m_ActionStateData = new StateData[0];
}
