/*
 * On Start, tweens the object by the offset moveToPos over time seconds.
 */
using DG.Tweening;
using UnityEngine;

public partial class MoveRelative : MonoBehaviour
{
    private void Start()
    {
        transform.DOMove(moveToPos, time).SetRelative().SetEase(ease);
    }
}
