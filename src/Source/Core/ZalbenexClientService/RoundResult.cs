namespace Source.Core.ZalbenexClientService
{
	/// <summary>
	/// How the local player's round ended.
	/// </summary>
	public enum RoundResult
	{
		Invalid,
		Won,
		Lost,
		Tied,

		// Names other copies of the client use for the same results.
		Win = Won,
		VICTORY = Won,
		Lose = Lost,
		LOSS = Lost,
		Tie = Tied,
	}
}
