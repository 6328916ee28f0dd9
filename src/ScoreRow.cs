/*
 * Fills a leaderboard row's rank, name and score labels and user ID from an entry or another row,
 * then activates it; Hide deactivates it.
 */
using UnityEngine;
using atrophy;

public class ScoreRow : MonoBehaviour {
	public UILabel rank;
	public UILabel name;
	public UILabel score;
	public User.OnlineID userId;
	
	public bool visible
	{
		get
		{
			// Reads false under an inactive parent even after Set activates the row.
			return gameObject.activeInHierarchy;
		}
	}
	
	public void Hide()
	{
		gameObject.SetActive( false );
	}
	
	public void Set( Leaderboard.Entry entry )
	{
		rank.text = entry.rank.ToString();
		name.text = entry.userName;
		score.text = entry.score.ToString();
		userId = entry.userID;
		
		gameObject.SetActive( true );
	}
	
	public void Set( ScoreRow row )
	{
		rank.text = row.rank.text;
		name.text = row.name.text;
		score.text = row.score.text;
		userId = row.userId;
		
		gameObject.SetActive( true );
	}
}
