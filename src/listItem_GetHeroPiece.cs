/*
 * Empty component: its Start and Update methods do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_GetHeroPiece : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
