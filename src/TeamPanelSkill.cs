/*
 * Fills a team-panel entry with a skill's icon, name, description and its unusable-state overlay.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public partial class TeamPanelSkill : MonoBehaviour
{
    public void Setup(Skill skill)
    {
        // With no icon component or an empty image name, no load is attempted and the current
        // sprite stays.
        if (icon != null && !Str.IsEmpty(skill.img))
        {
            icon.sprite = DMBundleUtil.LoadAsset<Sprite>(skill.img);
        }
        displayName.text = skill.localizedDisplayName;
        description.text = skill.localizedDescription;

        skillUnuseablePanel.Initialize(skill);
    }
}
