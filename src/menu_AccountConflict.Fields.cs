using UnityEngine.UI;

// The fields of menu_AccountConflict: the text that tells of the two accounts.
public partial class menu_AccountConflict
{
    public Text m_TxtDesc;
}
