// Stand-in for the Pushwoosh push-notification plugin's components (Pushwoosh, PushNotificationsIOS,
// PushNotificationsAndroid). The code only looks them up on objects (StartSceneManager); push is not
// available, so they do nothing.
using UnityEngine;

public class Pushwoosh : MonoBehaviour
{
}

public class PushNotificationsIOS : MonoBehaviour
{
}

public class PushNotificationsAndroid : MonoBehaviour
{
}
