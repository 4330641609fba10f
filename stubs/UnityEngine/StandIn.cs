// The stand-in engine's API for the host program (the start program that replaces the Unity player):
//   StandIn.RegisterScene(name, build)  - what SceneManager.LoadScene(name) runs: build() creates the scene's
//                                         root objects (new GameObject, AddComponent...); their Awake/OnEnable
//                                         run after build() returns, Start/Update on the next frames.
//   StandIn.RegisterPrefab(name, comps) - the components (class names: the game's, or the engine's such as Animator)
//                                         that a prefab or asset of that name holds,
//                                         beside the one whose class has the prefab's name.
//   StandIn.RegisterEmpty(comp, field)  - a serialized reference of that (game) component that the scenes and prefabs
//                                         leave empty: it gets no blank object.
//   StandIn.LoadFirstScene(name)        - loads the first scene at once, running the [RuntimeInitializeOnLoadMethod]
//                                         methods before and after it as their load type says.
//   StandIn.Pause(paused)               - sends OnApplicationFocus / OnApplicationPause to the behaviours.
//   StandIn.RunFrame(dt)                - one frame: time advances by dt seconds (scaled by Time.timeScale); while an
//                                         HTTP request is in flight the frame waits for it up to dt (at most 0.1 s) in
//                                         real time, so that game time doesn't run ahead of the network.
//   StandIn.Run(seconds, dt)            - frames of dt until that many seconds have passed.
//   StandIn.AwaitRequests(maxSeconds)   - waits in real time (at most that long) for the HTTP requests in flight, so that
//                                         their answers come on the next frame however long the server takes.
//   StandIn.Tap()                       - a touch on the screen: Input.GetMouseButtonDown(0) holds on the next frame.
//   StandIn.RootObjects(includeInactive)- the root GameObjects of the loaded scenes and of DontDestroyOnLoad.
//   StandIn.Fill(component)             - fills the component's serialized reference fields with blank objects,
//                                         as a scene would have filled them (two levels deep).
// Application.quitRequested tells whether the game called Application.Quit; Application.openedUrls lists OpenURL calls;
// AndroidJavaObject.calls lists the Java calls asked for.
// Settings (environment): STANDIN_HOSTS="host=127.0.0.1:8123,..." maps hosts named by the code to this machine
// (unmapped hosts other than loopback get a network error); GAME_RESOURCES is the Resources folder on disk;
// STANDIN_PLAYERPREFS the PlayerPrefs file; STANDIN_PERSISTENT / STANDIN_STREAMING / STANDIN_DATA the Application
// paths (default: folders under <temp>/standin); STANDIN_SEED seeds Random; STANDIN_PLATFORM the platform (Android);
// STANDIN_APP_VERSION / STANDIN_APP_ID the Application version and identifier. Debug writes to stderr.
using System;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandIn
    {
        public static void RegisterScene(string name, Action build) => SceneManager.Register(name, build);
        public static void RegisterPrefab(string name, params string[] components) => Engine.prefabs[name] = components;
        public static void RegisterEmpty(string component, string field) => Engine.emptyFields.Add((component, field));
        public static void LoadFirstScene(string name)
        {
            // The player's runtime has the Windows code pages (GameUtil reads text as code page 1252).
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            Engine.RunInitializeOnLoad(false);
            SceneManager.LoadNow(name, LoadSceneMode.Single);
            Engine.RunInitializeOnLoad(true);
        }
        public static void Pause(bool paused)
        {
            Engine.Broadcast("OnApplicationFocus", !paused);
            Engine.Broadcast("OnApplicationPause", paused);
        }
        public static void RunFrame(float deltaTime = 1f / 60f) => Engine.RunFrame(deltaTime);
        public static bool AwaitRequests(double maxSeconds) => Engine.AwaitRequests(maxSeconds);
        public static int Run(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = 0;
            for (float t = 0; t < seconds - 1e-6f; t += deltaTime) { Engine.RunFrame(Math.Min(deltaTime, seconds - t)); frames++; }
            return frames;
        }
        // A tap on an object (a button the host presses) lands inside that object's rect and its parents'.
        public static void Tap(GameObject on = null) { Input.tapFrame = Time.frameCount + 1; Input.tapTarget = on != null ? on.transform : null; }
        public static GameObject[] RootObjects(bool includeInactive = false) => Engine.Roots().Where(g => includeInactive || g.activeSelf).ToArray();
        public static T Fill<T>(T component) where T : Component { Engine.Fill(component); return component; }
        public static void MoveMouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0f);
    }
}
