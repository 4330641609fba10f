/*
 * Briefly announces an activated skill: ShowSkill fills in the skill's name and icon, fades the
 * panel in, holds it, fades it out and then deactivates it. Awake caches the CanvasGroup that the
 * fades drive.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class SkillActivationPanelBehaviour : MonoBehaviour
{
    public void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void ShowSkill(GSSkill skill)
    {
        // Skills with any direct-damage effect drawn from attack power get no announcement.
        if (skill.staticEffects.Exists(x => x.doesDirectDamage && x.statSource == StatType.attackPower))
            return;

        gameObject.SetActive(true);
        canvasGroup.alpha = 0f;

        skillName.text = skill.localizedDisplayName;

        GameObject skillIconObject = skillIcon.gameObject;
        var skillSwapper = skillIconObject.GetComponent<SpriteSwapper>();
        skillSwapper.SetSprite(skill.img);

        // The panel is visible for 1.25 s in all: 0.25 s fade in, 0.75 s hold, 0.25 s fade out.
        var mySequence = DOTween.Sequence();
        mySequence.Append(canvasGroup.DOFade(1.0f, 0.25f));
        mySequence.AppendInterval(.75f);
        mySequence.Append(canvasGroup.DOFade(0.0f, 0.25f));
        mySequence.OnComplete(delegate ()
        {
            gameObject.SetActive(false);
        });
    }
}
