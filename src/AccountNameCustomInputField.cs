/*
 * Wraps the input field's select-all behaviour in a public method that other code can call.
 */
using UnityEngine.UI;

public class AccountNameCustomInputField : InputField
{
    public void SelectAllText()
    {
        SelectAll();
    }
}
