/*
 * On Start, DOTween moves the object by moveToPos from where it is, over time seconds.
 */
using UnityEngine;
using DG.Tweening;

public class MoveRelative : MonoBehaviour
{
    public Vector3 moveToPos;
    public float time;
    public Ease ease;

    void Start()
    {
        transform.DOMove(moveToPos, time).SetEase(ease).SetRelative();
    }
}
