/*
 * Makes a group of buttons behave as radio buttons. Each button's click reports its index to
 * ButtonSelected, which marks only that button as selected. Start wires these listeners and turns
 * off each button's own toggling, so this component alone decides which button is selected.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Core.UI
{
    /// <summary>
    /// Adjust interactable state based on if the button is selected or not.
    /// </summary>
    public partial class ButtonRadioBehaviour : MonoBehaviour
    {
        [System.Obsolete("Use GetSelectedIndex and this.m_RadioGroup[index].FakePress() instead.")]
        public int selectedIndex
        {
            get { return m_SelectedIndex; }
            set
            {
                if (value < m_RadioGroup.Length)
                {
                    m_RadioGroup[value].FakePress();
                }
            }
        }

        public int GetSelectedIndex()
        {
            return m_SelectedIndex;
        }

        public void DeSelect()
        {
            ButtonSelected(-1);
        }

        void Start()
        {
            for (int i = 0; i < m_RadioGroup.Length; i++)
            {
                // This copy gives each listener its own index. Capturing i directly would leave
                // every listener seeing the loop's final value.
                int index = i;
                m_RadioGroup[i].AddListener_onClick(() =>
                {
                    ButtonSelected(index);
                });

                m_RadioGroup[i].m_ToggleOnClick = false;
            }

            // A default outside the group's range, such as -1, leaves nothing selected at start.
            if (m_SelectedByDefault >= 0 && m_SelectedByDefault < m_RadioGroup.Length)
            {
                m_RadioGroup[m_SelectedByDefault].selected = true;
                ButtonSelected(m_SelectedByDefault);
            }
        }

        void ButtonSelected(int index)
        {

            // Clicking the selected button again clears the selection only when m_CanDeSelect is
            // set. Index -1, which DeSelect passes, matches no button, so every button ends up
            // unselected.
            if (index == m_SelectedIndex && m_CanDeSelect)
            {
                m_SelectedIndex = -1;
            }
            else
            {
                m_SelectedIndex = index;
            }

            for (int i = 0; i < m_RadioGroup.Length; i++)
            {
                m_RadioGroup[i].selected = (i == m_SelectedIndex);
            }
        }
    }
}
