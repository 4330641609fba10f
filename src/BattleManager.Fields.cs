using System.Collections.Generic;

// What the battle loop keeps between turns: the loader of the character models, the enemies
// beaten and the characters killed this turn, looping effect animations to stop, and the game
// speed to give back after a wave entry.
public partial class BattleManager
{
    public bool loadingComplete;
    // Set by the tutorial while it holds the enemies back.
    public bool delayStart;
    public List<BattleCharacter> defeatedEnemies = new List<BattleCharacter>();
    public List<BattleCharacter> charactersKilledThisTurn = new List<BattleCharacter>();

    private CharLoader charLoader;
    private List<Effect> loopingFxEffects = new List<Effect>();
    private int formerGameSpeed;
}
