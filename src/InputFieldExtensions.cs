/*
 * Reads the touch screen keyboard held by an InputField through reflection on its m_Keyboard
 * field.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class InputFieldExtensions
{
    private static FieldInfo s_TouchScreenKeyboard;

    static InputFieldExtensions()
    {
        // The field is looked up once, with both public and non-public flags. If it is not found,
        // the cached value stays null.
        s_TouchScreenKeyboard = typeof(InputField).GetField("m_Keyboard", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    }

    public static TouchScreenKeyboard GetTouchScreenKeyboard(this InputField self)
    {
        if (self == null)
        {
            return null;
        }

        // Returns null when the field was not found or the stored value is not a
        // TouchScreenKeyboard.
        return s_TouchScreenKeyboard != null ? s_TouchScreenKeyboard.GetValue(self) as TouchScreenKeyboard : null;
    }
}
