// Stands in for Master Audio (DarkTonic.MasterAudio): sound is not rebuilt. MasterAudio keeps its sound
// groups (the child objects of its own object and of each DynamicSoundGroupCreator that creates its
// items), their volumes and fades, and its buses paused or not; a sound played is started on the
// group's variation, which plays nothing and so is never playing.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public static MasterAudio Instance { get; private set; }
        public static List<GroupBus> GroupBuses => Instance != null ? Instance.groupBuses : NoBuses;

        static readonly List<GroupBus> NoBuses = new List<GroupBus>();
        static readonly Dictionary<string, SoundGroupVariation> groups = new Dictionary<string, SoundGroupVariation>();

        // The game's audio prefab routes its buses through one mixer; the stand-in holds one such bus.
        public List<GroupBus> groupBuses = new List<GroupBus> { new GroupBus { busName = "Master", mixerChannel = new AudioMixerGroup { audioMixer = new AudioMixer() } } };

        void Awake()
        {
            Instance = this;
            foreach (Transform child in transform) AddGroup(child.name, child);
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        internal static void AddGroup(string name, Transform parent)
        {
            if (groups.TryGetValue(name, out var existing) && existing != null) return;
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent);
            go.AddComponent<AudioSource>();
            var variation = go.AddComponent<SoundGroupVariation>();
            variation.SoundGroupName = name;
            variation.volume = 1f;
            groups[name] = variation;
        }

        internal static void RemoveGroup(string name)
        {
            if (groups.TryGetValue(name, out var v) && v != null) Destroy(v.gameObject);
            groups.Remove(name);
        }

        static SoundGroupVariation Find(string sType) =>
            sType != null && groups.TryGetValue(sType, out var v) && v != null ? v : null;

        public static bool SoundGroupExists(string sType) => Find(sType) != null;

        public static PlaySoundResult PlaySound(string sType)
        {
            var v = Find(sType);
            return v == null ? null : new PlaySoundResult { SoundPlayed = true, ActingVariation = v };
        }

        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f) =>
            PlaySound(sType) != null;

        public static float GetGroupVolume(string sType) => Find(sType)?.volume ?? 0f;

        // Nothing sounds here, so a fade lands on its target volume at once.
        public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime)
        {
            var v = Find(sType);
            if (v != null) v.volume = newVolume;
        }

        public static void FadeOutAllOfSound(string sType, float fadeTime) { }

        public static void StopAllOfSound(string sType) { }

        public static void PauseBus(string busName) => SetBusPaused(busName, true);

        public static void UnpauseBus(string busName) => SetBusPaused(busName, false);

        static void SetBusPaused(string busName, bool paused)
        {
            foreach (var bus in GroupBuses)
                if (bus.busName == busName) bus.isPaused = paused;
        }
    }

    public class GroupBus
    {
        public string busName;
        public bool isPaused;
        public AudioMixerGroup mixerChannel;
    }

    public class PlaySoundResult
    {
        public bool SoundPlayed;
        public SoundGroupVariation ActingVariation;
    }

    public class SoundGroupVariation : MonoBehaviour
    {
        public string SoundGroupName;
        internal float volume;

        public AudioSource VarAudio => GetComponent<AudioSource>();
        public bool IsPlaying => false;
        public bool AudioLoops => VarAudio != null && VarAudio.loop;

        public void FadeOutNow(float fadeTime = 0f) { }
    }

    public class DynamicSoundGroupCreator : MonoBehaviour
    {
        public bool createOnAwake = true, removeGroupsOnSceneChange = true;

        void Awake()
        {
            if (createOnAwake) CreateItems();
        }

        public void CreateItems()
        {
            foreach (Transform child in transform) MasterAudio.AddGroup(child.name, child);
        }

        public void RemoveItems()
        {
            foreach (Transform child in transform) MasterAudio.RemoveGroup(child.name);
        }
    }
}
