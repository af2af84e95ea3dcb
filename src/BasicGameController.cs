/*
 * Sets the scoring, time limits and round rules shared by single-round games, and adds an
 * end-of-game score reveal. After the base StartState enters EndOfGame, it builds one score row
 * per user from UserTemplate under TotalScoreUserContent. It then reveals the rows one at a time
 * in ascending score order, waiting for each ShowUser coroutine to finish. After a pause it
 * flashes the loading screen's TV static with its sound and calls AdvanceGame.
 */
using System.Collections;
using System.Collections.Generic;

public class BasicGameController : GameController
{
	protected override int PlayerAnswerPickedScore => 1000;

	protected override int PlayerPicksHouseScore => -250;

	protected override int PlayerPuntedAnswerPickedScore => 500;

	protected override int PlayerPicksPuntScore => -250;

	/// <summary>
	/// LetsPlayMode adds 15 seconds to both limits: input goes from 75 to 90 and voting from 60 to
	/// 75.
	/// </summary>
	protected override int InputTimeLimit => 75 + (Singleton<GameManager>.Instance.LetsPlayMode ? 15 : 0);

	protected override int VotingTimeLimit => 60 + (Singleton<GameManager>.Instance.LetsPlayMode ? 15 : 0);

	protected override int RoundCount => 1;

	protected override bool AllowPuntOnFinalAnswer => true;

	protected override bool WaitForFirstUserBeforeStartingTimer => true;

	protected override string TaskDescriptionText => "";

	protected override bool CapitalizeAnswers => false;

	protected override string WaitingMessage => "WAITING";

	protected override IEnumerator StartState(State state)
	{
		yield return base.StartState(state);
		if (state == State.EndOfGame)
		{
			UnityEngine.Resources.UnloadUnusedAssets();
			UserContent.gameObject.SetActive(false);
			// Rows are created in the user list's order, and each row's index is its position in
			// that list, not its rank.
			List<UserScore> totalUserScores = new List<UserScore>();
			int i;
			for (i = 0; i < Singleton<UserManager>.Instance.Users.Count; i++)
			{
				UnityEngine.GameObject scoreObject = UnityEngine.Object.Instantiate(UserTemplate);
				scoreObject.transform.SetParent(TotalScoreUserContent,false);
				UserScore newScore = scoreObject.GetComponent<UserScore>();
				newScore.SetUser(Singleton<UserManager>.Instance.Users[i]);
				newScore.SetIndex(i);
				newScore.HideUser(false);
				totalUserScores.Add(newScore);
			}
			TotalScoreContainer.SetActive(value: true);
			List<UserManager.User> sortedUsers = new List<UserManager.User>();
			sortedUsers.AddRange(Singleton<UserManager>.Instance.Users);
			// The sort is ascending, so the lowest score is revealed first and the highest last;
			// scores 300, 1000 and 500 reveal as 300, 500, 1000.
			sortedUsers.Sort((UserManager.User a, UserManager.User b) => a.Score.CompareTo(b.Score));
			UserScore userScore;
			for (i = 0; i < sortedUsers.Count; i++)
			{
				// Finds the row whose User is this sorted user, so the reveal follows score order
				// even though the rows were built in list order.
				userScore = totalUserScores.Find((UserScore x) => x.User == sortedUsers[i]);
				yield return userScore.ShowUser();
			}
			yield return Yielders.Seconds(2.5f);
			Singleton<LoadingScreen>.Instance.TVStatic.SetActive(value: true);
			Singleton<AudioManager>.Instance.PlaySound("TVStatic");
			// The static stays on screen for 0.34 seconds before the game advances.
			yield return Yielders.Seconds(0.34f);
			Singleton<LoadingScreen>.Instance.TVStatic.SetActive(value: false);
			Singleton<GameManager>.Instance.AdvanceGame();
		}
	}
}
