using System.Linq;
using Xunit;

public class BattleAffinityTests
{
    private static Character Hero(string affinity)
    {
        Character hero = new Character();
        hero.affinity = affinity;
        return hero;
    }

    private static Effect Buff(StatType statAffected, string affinity, float fraction)
    {
        Effect buff = new Effect();
        buff.type = EffectType.Buff;
        buff.statAffected = statAffected;
        buff.property = affinity;
        buff.fraction = fraction;
        return buff;
    }

    // Every hit's damage is scaled by the attacker's bonus against the target's affinity, less the
    // target's defense against the attacker's: a bonus against another affinity does nothing.
    [Fact]
    public void Affinity_bonus_counts_only_against_its_affinity_and_defense_lowers_it()
    {
        Character attacker = Hero("Wyld");
        attacker.StackEffect(Buff(StatType.affinityBonus, "Dark", 0.5f));
        Character darkTarget = Hero("Dark");
        Character gaeaTarget = Hero("Gaea");

        Assert.Equal(1.5f, attacker.GetAffinityDamageModifier(darkTarget), 3);
        Assert.Equal(1f, attacker.GetAffinityDamageModifier(gaeaTarget), 3);

        darkTarget.StackEffect(Buff(StatType.affinityDefense, "Wyld", 0.2f));
        Assert.Equal(1.2f, attacker.GetAffinityDamageModifier(darkTarget), 3);
    }

    // An effect that overrides a hero's affinity makes the hero fight as that affinity.
    [Fact]
    public void Overridden_affinity_decides_the_advantage()
    {
        Character attacker = Hero("Wyld");
        attacker.StackEffect(Buff(StatType.affinityBonus, "Dark", 0.5f));
        Character target = Hero("Gaea");

        target.currentAffinity = "Dark";

        Assert.Equal(1.5f, attacker.GetAffinityDamageModifier(target), 3);
    }

    // The speed simulation sorts its people by speed: equal speeds, and a person with himself, compare as
    // equal, so a sort of tied people neither throws nor puts a slower one after a faster.
    [Fact]
    public void Speed_sim_people_of_equal_speed_compare_equal()
    {
        var people = new SpeedSim2.SimPerson[40];
        for (int i = 0; i < people.Length; i++)
            people[i] = new SpeedSim2.SimPerson { speed = i % 2 == 0 ? 1f : 2f };

        Assert.Equal(0, people[0].CompareTo(people[0]));
        Assert.Equal(0, people[0].CompareTo(people[2]));
        System.Array.Sort(people);
        Assert.Equal(new[] { 1f, 2f }, people.Select(p => p.speed).Distinct());
    }
}
