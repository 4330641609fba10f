/*
 * Reads the VIP reward's chest-skin enum from JSON and maps values the converter rejects to
 * Skintype.None.
 */
using System;
using Core;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;
// ReSharper disable All


[Serializable]
public partial class GSVipReward : GSStaticData<GSVipReward>
{
    private class RewardChestSkinConverter : EnumJsonConverter<RewardSequenceScreen.Skintype>
    {
        public override RewardSequenceScreen.Skintype InvalidValue()
        {
            return RewardSequenceScreen.Skintype.None;
        }
    }
}
