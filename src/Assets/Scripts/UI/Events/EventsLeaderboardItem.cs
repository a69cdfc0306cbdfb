/*
 * Resets a leaderboard panel to its empty state. The row template is hidden, a pool of ten rows
 * built from it is created on first use and reset on every refresh, and only the no-scores-yet
 * view stays visible.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class EventsLeaderboardItem : MonoBehaviour
{
	public GameSparksScoreDisplay scoreDisplayTemplate;

	[Header("Display Parents")]
	public GameObject scoresDisplayParent;
	public GameObject noScoresYetParent;
	public GameObject scoresLoadingParent;

	private TypedObjectPool<GameSparksScoreDisplay> scoreDisplayPool;

	public void Refresh(TimedEventMeta eventItem)
	{
		scoreDisplayTemplate.gameObject.SetActive(false);

		if (scoreDisplayPool == null)
		{
			scoreDisplayPool = new TypedObjectPool<GameSparksScoreDisplay>(scoreDisplayTemplate, 10);
		}
		scoreDisplayPool.reset();
		scoresDisplayParent.gameObject.SetActive(false);
		scoresLoadingParent.gameObject.SetActive(false);
		noScoresYetParent.gameObject.SetActive(true);


	}
}
