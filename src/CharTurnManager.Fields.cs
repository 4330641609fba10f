using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

// The turn order's state: the characters in turn order, whose turn it is and the round count.
public partial class CharTurnManager
{
	public List<BattleCharacter> sortedCharacters = new List<BattleCharacter>();
	public BattleCharacter activeCharacter;
	public ObscuredInt activeCharacterIndex;
	public int currentRound;
	public CharIndicatorManager indicatorManager;
}
