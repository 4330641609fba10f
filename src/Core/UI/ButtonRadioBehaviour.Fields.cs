using UnityEngine;

namespace Core.UI
{
    // The buttons of the radio group and its selection (the methods are in ButtonRadioBehaviour.cs).
    public partial class ButtonRadioBehaviour
    {
        [SerializeField]
        public ButtonBehaviour[] m_RadioGroup = new ButtonBehaviour[0];
        // The button selected on Start; negative selects none.
        [SerializeField]
        private int m_SelectedByDefault = -1;
        [SerializeField]
        private bool m_CanDeSelect;

        private int m_SelectedIndex = -1;
    }
}
