/*
 * Two objects per toggle show the on and off state, and Select turns this toggle on while turning
 * off every sibling SimpleToggle under the same parent, so one stays selected per group.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class SimpleToggle : MonoBehaviour {

    void Awake()
    {
        //Find out which one is on by default, if any.
        selected.gameObject.SetActive(defaultOn);
        deselected.gameObject.SetActive(!defaultOn);

    }

    public void Select()
    {
        selected.gameObject.SetActive(true);
        deselected.gameObject.SetActive(false);

        if (transform.parent != null)
        {
            // Siblings without a SimpleToggle are skipped, and a toggle with no parent only
            // changes its own state.
            foreach (Transform child in transform.parent)
            {
                if (child == transform)
                    continue;

                SimpleToggle st = child.GetComponent<SimpleToggle>();
                if (st != null)
                    st.Deselect();
            }
        }
    }

    public void Deselect()
    {

        selected.gameObject.SetActive(false);
        deselected.gameObject.SetActive(true);
    }

}
