/*
 * Plays a button sound each time the Button on the same GameObject is clicked. Start hooks one
 * click listener; PlaySound skips the NO_SOUND type and otherwise asks AudioManager to play it. A
 * ButtonBehaviour on the same object is only looked up and stored.
 */
using Core.UI;
using UnityEngine; 
using UnityEngine.UI;

public partial class PlaySFXButton : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        FindAndHookButton();
    }

    void ButtonPressedHook()
    {
        PlaySound();
    }

    void PlaySound()
    {
        if (buttonType != AudioManager.ButtonType.NO_SOUND)
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(buttonType);
        }
    }

    void FindAndHookButton()
    {
        if (GetComponent<Button>() != null)
        {
            m_Button = GetComponent<Button>();
            m_Button.onClick.AddListener(() =>
            {
                ButtonPressedHook();
            });
        }

        if (GetComponent<ButtonBehaviour>() != null)
        {
            m_ButtonBehaviour = GetComponent<ButtonBehaviour>();
        }
    }
}
