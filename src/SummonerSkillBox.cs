/*
 * Copies a skill's upper-cased localized name, its description and its image into the box's text
 * and sprite fields. Setup can be called again to show another skill.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

//---
public partial class SummonerSkillBox : MonoBehaviour
{
    #region Inspector Data

    [SerializeField]
    private Text m_TxtSkillName;
    [SerializeField]
    private Text m_TxtSkillDesc;
    [SerializeField]
    private SpriteSwapper m_SkillImage;

    #endregion

    #region Public Functions

    //---
    public void Setup(Skill aSkill)
    {
        m_TxtSkillName.text = aSkill.localizedDisplayName.ToUpper();
        m_TxtSkillDesc.text = aSkill.localizedDescription;
        m_SkillImage.SetSprite(aSkill.img, true);
    }

    #endregion
};
//---
