/*
 * Stateless helpers: tolerance comparisons, conversion between frames and seconds at the fixed FPS
 * rate, ground-plane vector mapping, arc interpolation, hierarchy searches, canvas measurement and
 * timed loops. The coroutines here run only when the caller starts them, for instance with
 * StartCoroutine or a TaskManager task, and they advance by Time.deltaTime each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Math, transform, canvas and fading helpers shared by the game's behaviours.
    /// </summary>
    public static class Util
    {
        public const float EPSILON = 0.00001f;
        public const float LOW_PRECISION_EPSILON = 0.001f;
        public const float SUPER_LOW_PRECISION_EPSILON = 0.01f;
        public const float LOWEST_PRECISION_EPSILON = 0.1f;

        public const float ASPECT_16_9 = 16f / 9f;

        // The game steps its frame-based timings at 30 frames a second.
        public const float FPS = 30f;
        public const float SPF30 = 1f / FPS;

        public static bool Approximately(float a, float b)
        {
            // The comparison is strict, so a difference exactly equal to the tolerance does not
            // count as equal.
            return Mathf.Abs(a - b) < EPSILON;
        }

        public static bool Approximately(double a, double b)
        {
            return Math.Abs(a - b) < EPSILON;
        }

        public static bool ApproximatelyLowPrecision(float a, float b)
        {
            return Mathf.Abs(a - b) < LOW_PRECISION_EPSILON;
        }

        public static bool VectorEquals(Vector3 a, Vector3 b)
        {
            // Compares squared length against the squared tolerance to avoid a square root, so
            // points closer than EPSILON count as equal.
            return (a - b).sqrMagnitude < EPSILON * EPSILON;
        }

        public static float SqrDistance(Vector3 a, Vector3 b)
        {
            return (a - b).sqrMagnitude;
        }

        // Modulo whose result takes the sign of the divisor, so -1 mod 5 is 4.
        public static int Mod(int value, int divisor)
        {
            int result = value % divisor;
            // Raw % keeps the sign of the value; when a nonzero remainder and the divisor differ
            // in sign, adding the divisor moves it into range. E.g. -7 % 3 is -1, and adding 3
            // gives 2. A zero divisor throws for ints.
            return (result != 0 && (result < 0) != (divisor < 0)) ? result + divisor : result;
        }

        public static float Mod(float value, float divisor)
        {
            float result = value % divisor;
            // The float version follows the same rule, e.g. Mod(-0.5, 2) gives 1.5; a zero divisor
            // gives NaN.
            return (result != 0 && (result < 0) != (divisor < 0)) ? result + divisor : result;
        }

        // Tangent of an angle in degrees.
        public static float Tan(float degrees)
        {
            return Mathf.Tan(degrees * Mathf.Deg2Rad);
        }

        public static float FramesToSeconds(int frames)
        {
            // E.g. 45 frames give 1.5 seconds.
            return frames * SPF30;
        }

        public static int SecondsToFrames(float seconds)
        {
            // Rounds to the nearest whole frame, e.g. 0.1 seconds gives 3 frames.
            return Mathf.RoundToInt(seconds * FPS);
        }

        // Ground-plane helpers: a 3D point maps onto (x, z).
        public static Vector2 Vector3To2(Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        public static Vector3 Vector2To3(Vector2 v, float y)
        {
            return new Vector3(v.x, y, v.y);
        }

        public static Vector2 Vector2Mul(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }

        public static Vector3 Vector3Mul(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public static Color NewColor(Color color, float alpha)
        {
            return new Color(color.r, color.g, color.b, alpha);
        }

        // Channel by channel; a zero divisor channel leaves the dividend's channel as it is.
        public static Color DivideColors(Color a, Color b)
        {
            return new Color(
                Approximately(b.r, 0f) ? a.r : a.r / b.r,
                Approximately(b.g, 0f) ? a.g : a.g / b.g,
                Approximately(b.b, 0f) ? a.b : a.b / b.b,
                Approximately(b.a, 0f) ? a.a : a.a / b.a);
        }

        // With thousands separators: 12345 is "12,345".
        public static string FormatNumber(this int number)
        {
            // N0 uses the current culture's group separator, so the separator is not always a
            // comma.
            return number.ToString("N0");
        }

        public static string FormatNumber(this long number)
        {
            return number.ToString("N0");
        }

        // A parabolic hop straight up: the height peaks at t = 0.5.
        public static Vector3 LerpArc2(Vector3 start, Vector3 end, float arcHeight, float t)
        {
            // 4t(1-t) is 0 at both ends and 1 at t = 0.5, so the peak sits exactly arcHeight above
            // the straight line; e.g. t = 0.25 gives 0.75 of it.
            return Vector3.Lerp(start, end, t) + Vector3.up * (arcHeight * 4f * t * (1f - t));
        }

        // An arc bowed along arcNormal whose highest point comes at t = apex (0..1).
        public static Vector3 LerpArc3(Vector3 start, Vector3 end, Vector3 arcNormal, float arcHeight, float apex, float t)
        {
            float rise;
            if (t <= apex)
            {
                // Before the apex, u runs from 1 down to 0, so rise climbs from 0 to 1; after the
                // apex, u runs from 0 to 1 and rise falls back to 0. E.g. apex 0.25 and t 0.125
                // give u 0.5 and rise 0.75. An apex of 0 or 1 takes the guarded branch instead of
                // dividing by zero.
                float u = apex > 0f ? 1f - t / apex : 0f;
                rise = 1f - u * u;
            }
            else
            {
                float u = apex < 1f ? (t - apex) / (1f - apex) : 1f;
                rise = 1f - u * u;
            }
            // arcNormal is normalized, so only its direction matters and arcHeight alone sets the
            // distance; a zero normal gives no offset.
            return Vector3.Lerp(start, end, t) + arcNormal.normalized * (arcHeight * rise);
        }

        public static Transform FindInTransformChildren(Transform parent, string name)
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < parent.childCount; ++i)
            {
                Transform child = parent.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
                Transform found = FindInTransformChildren(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static Transform FindChildIgnoreCase(Transform parent, string name)
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < parent.childCount; ++i)
            {
                Transform child = parent.GetChild(i);
                // Searches in the same depth-first order as FindInTransformChildren, but names
                // compare ordinally ignoring case.
                if (string.Equals(child.name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
                Transform found = FindChildIgnoreCase(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // The component of the topmost ancestor (or the transform itself) that has one.
        public static T GetComponentInHighestParent<T>(Transform transform) where T : Component
        {
            T highest = null;
            // The walk never stops early: every level up to the root is checked and later hits
            // overwrite earlier ones, and the result is null when no level has the component.
            for (Transform current = transform; current != null; current = current.parent)
            {
                T component = current.GetComponent<T>();
                if (component != null)
                {
                    highest = component;
                }
            }
            return highest;
        }

        public static void SetLayer(GameObject gameObject, string layerName)
        {
            SetLayer(gameObject, LayerMask.NameToLayer(layerName), true);
        }

        public static void SetLayer(GameObject gameObject, int layer, bool recursive)
        {
            if (gameObject == null)
            {
                return;
            }
            gameObject.layer = layer;
            if (!recursive)
            {
                return;
            }
            // Iterating a Transform yields its direct children; the recursion carries the layer
            // down to every descendant.
            foreach (Transform child in gameObject.transform)
            {
                SetLayer(child.gameObject, layer, true);
            }
        }

        public static Material[] GetMaterials(GameObject gameObject, bool includeChildren, bool includeInactive)
        {
            var materials = new List<Material>();
            Renderer[] renderers = includeChildren
                ? gameObject.GetComponentsInChildren<Renderer>(includeInactive)
                : gameObject.GetComponents<Renderer>();
            for (int i = 0; i < renderers.Length; ++i)
            {
                materials.AddRange(renderers[i].materials);
            }
            return materials.ToArray();
        }

        // Drops a point onto the ground below it: a ray cast down from above the point along -up.
        public static Vector3 FindGround(Vector3 position, Vector3 up, int layerMask)
        {
            // The ray starts 100 units above the point along up and reaches 200 units, so ground
            // within 100 units above or below is found; with no hit, the point comes back
            // unchanged.
            const float castHeight = 100f;
            RaycastHit hit;
            if (Physics.Raycast(new Ray(position + up * castHeight, -up), out hit, castHeight * 2f, layerMask))
            {
                return hit.point;
            }
            return position;
        }

        public static float GetCanvasScale(RectTransform rectTransform)
        {
            // Falls back to a scale of 1 when there is no rect or no root canvas is found.
            Canvas canvas = rectTransform != null ? rectTransform.GetRootCanvas() : null;
            return canvas != null ? canvas.scaleFactor : 1f;
        }

        public static Vector2 GetCanvasResolution(Canvas canvas)
        {
            if (canvas == null)
            {
                // With no canvas, the screen's pixel size is returned.
                return new Vector2(Screen.width, Screen.height);
            }
            // Otherwise the size of the root canvas rect is returned, in canvas units, which
            // differ from pixels when the canvas is scaled.
            return ((RectTransform) canvas.rootCanvas.transform).rect.size;
        }

        public static Vector2 GetCanvasResolution(RectTransform rectTransform)
        {
            return GetCanvasResolution(rectTransform != null ? rectTransform.GetRootCanvas() : null);
        }

        // The rect's screen-space bounds; with no canvas given, the rect's own root canvas is used.
        public static Rect ScreenRectForRectTransform(this RectTransform rectTransform, Canvas canvas = null)
        {
            if (canvas == null)
            {
                canvas = rectTransform.GetRootCanvas();
            }
            Camera camera = canvas.GetWorldCamera();
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            // All four corners are projected and the min and max taken, so the result still bounds
            // a rotated rect; WorldToScreenPoint treats a null camera as screen space.
            Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
            Vector2 max = min;
            for (int i = 1; i < 4; ++i)
            {
                Vector2 point = RectTransformUtility.WorldToScreenPoint(camera, corners[i]);
                min = Vector2.Min(min, point);
                max = Vector2.Max(max, point);
            }
            return new Rect(min, max - min);
        }

        // A world point seen by the main camera, placed on the canvas at the given depth.
        public static Vector3 ProjectOntoCanvas(Vector3 worldPosition, Canvas canvas, float depth = 0f)
        {
            // Camera.main must exist; the screen point's z is replaced by depth in both branches.
            Vector3 screenPoint = Camera.main.WorldToScreenPoint(worldPosition);
            Canvas root = canvas.rootCanvas;
            Camera canvasCamera = root.GetWorldCamera();
            if (canvasCamera == null)
            {
                // With no canvas camera, the screen point itself is returned, as screen-space
                // overlay coordinates.
                return new Vector3(screenPoint.x, screenPoint.y, depth);
            }
            Vector3 onCanvas;
            RectTransformUtility.ScreenPointToWorldPointInRectangle((RectTransform) root.transform, screenPoint, canvasCamera, out onCanvas);
            onCanvas.z = depth;
            return onCanvas;
        }

        // Fits a world-space canvas to the camera's view at the canvas' distance. With
        // resizeToMatchAspect the canvas rect first takes the camera's aspect, changing its height
        // (resizeHeight) or its width.
        public static void ScaleWorldCanvasToViewport(Canvas canvas, Camera camera, bool resizeToMatchAspect, bool resizeHeight)
        {
            var rectTransform = (RectTransform) canvas.transform;
            // Distance is measured along the camera's forward axis, since the view height at that
            // depth is 2 d tan(fov/2); e.g. d 10 and fov 60 give about 11.55.
            float distance = Vector3.Dot(rectTransform.position - camera.transform.position, camera.transform.forward);
            float viewHeight = 2f * distance * Tan(0.5f * camera.fieldOfView);
            float viewWidth = viewHeight * camera.aspect;

            Vector2 size = rectTransform.rect.size;
            if (resizeToMatchAspect)
            {
                if (resizeHeight)
                {
                    size.y = size.x / camera.aspect;
                }
                else
                {
                    size.x = size.y * camera.aspect;
                }
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
            }

            // The smaller ratio makes the whole rect fit inside the view; e.g. a 20 by 11.25 view
            // and a 1000 by 1000 rect give min(0.02, 0.01125) = 0.01125.
            float scale = Mathf.Min(viewWidth / size.x, viewHeight / size.y);
            rectTransform.localScale = new Vector3(scale, scale, scale);
        }

        // Sets the alpha of every canvas renderer at and under the transform.
        public static void SetAlphaRecursively(Transform root, float alpha)
        {
            root.ApplyRecursively(t =>
            {
                CanvasRenderer canvasRenderer = t.GetComponent<CanvasRenderer>();
                if (canvasRenderer != null)
                {
                    canvasRenderer.SetAlpha(alpha);
                }
            });
        }

        // Like DoForDuration, but ends early, at progress 1, on the first frame that stopWhen is true.
        public static IEnumerator DoForDuration(float duration, Action<float> action, Func<bool> stopWhen)
        {
            float timer = 0f;
            // stopWhen is checked before each step, so when it is already true the action only
            // gets the final 1.
            while (timer < duration && !stopWhen())
            {
                action(timer / duration);
                yield return null;
                timer += Time.deltaTime;
            }
            action(1f);
        }

        // Fades the UI under the transform from startAlpha (the root's current alpha when left
        // negative) to targetAlpha over the duration, reporting each alpha to onAlpha.
        public static IEnumerator Fade(Transform root, float targetAlpha, float duration, float startAlpha = -1f, Action<float> onAlpha = null)
        {
            if (startAlpha < 0f)
            {
                CanvasRenderer canvasRenderer = root.GetComponent<CanvasRenderer>();
                // When the root itself has no CanvasRenderer, the start alpha is taken as 1.
                startAlpha = canvasRenderer != null ? canvasRenderer.GetAlpha() : 1f;
            }

            float timer = 0f;
            while (timer < duration)
            {
                // Progress is timer / duration, so the first frame uses startAlpha exactly; a
                // duration of 0 or less skips the loop and sets the target at once.
                float alpha = Mathf.Lerp(startAlpha, targetAlpha, timer / duration);
                SetAlphaRecursively(root, alpha);
                if (onAlpha != null)
                {
                    onAlpha(alpha);
                }
                yield return null;
                timer += Time.deltaTime;
            }

            // This final set makes the alpha land exactly on the target, because the last frame in
            // the loop stops short of progress 1.
            SetAlphaRecursively(root, targetAlpha);
            if (onAlpha != null)
            {
                onAlpha(targetAlpha);
            }
        }

        // Calls the action each frame with the progress 0..1 over the duration, ending with 1, then
        // onComplete.
        public static IEnumerator DoForDuration(float duration, Action<float> action, Action onComplete = null)
        {
            float timer = 0f;
            while (timer < duration)
            {
                // Progress lags a frame behind elapsed time: the first call gets 0, and the last
                // value inside the loop stays below 1.
                action(timer / duration);
                yield return null;
                timer += Time.deltaTime;
            }
            // The closing call with 1 also runs when duration is 0 or less, after no loop steps at
            // all.
            action(1f);
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
