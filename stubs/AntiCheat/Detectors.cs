// Stands in for CodeStage.AntiCheat's detectors (Anti-Cheat Toolkit): nothing is watched here, so a
// detector never calls its callback.
using System;

namespace CodeStage.AntiCheat.Detectors
{
    public static class InjectionDetector
    {
        public static void StartDetection(Action<string> callback) { }
        public static void StopDetection() { }
    }

    public static class ObscuredCheatingDetector
    {
        public static void StartDetection(Action callback) { }
        public static void StopDetection() { }
    }
}
