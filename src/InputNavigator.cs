using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class InputNavigator : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // The EventSystem is stored once at start, so an EventSystem made later is never used.
        system = EventSystem.current;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            Selectable next = null;

            // Nothing is selected, so there is nothing to move from.
            if (system.currentSelectedGameObject == null)
            {
                return;
            }

            // Shift+Tab moves up through the navigation, Tab alone moves down.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                // Throws if the selected object has no Selectable.
                next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();
            }
            else
            {
                next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
            }

            if (next != null)
            {
                //Handle special cases first.
                var input = (next.GetComponent<InputField>());

                if (input != null)
                {
                    // A simulated click on an InputField also puts it into text editing, not just
                    // selection.
                    input.OnPointerClick(new PointerEventData(system));
                }

                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
            }
        }
    }
}
