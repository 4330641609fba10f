using System;
using ServerObjects;

// What BrawlManager keeps between requests: the running and the ended brawl with their flags, the
// offered opponent, and the callbacks waiting on a request in flight.
public partial class BrawlManager
{
	private bool Initialized;
	private Brawl brawl;
	private Brawl endedBrawl;
	private bool hasEndedBrawl;
	private bool hasEndedSeason;
	private Action<Brawl> onComplete;

	private ServerObj_Response opponentData;
	private bool updatingOpponent;
	private Action<ServerObj_Response> onOpponentComplete;
}
