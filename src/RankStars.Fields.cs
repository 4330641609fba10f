using UnityEngine;

// A row of rank stars: the star objects, the full and empty star sprites, and the count shown.
public partial class RankStars
{
	private int m_StarQ;

	public GameObject[] rankStars = new GameObject[0];
	public Sprite imgFullStar;
	public Sprite imgEmptyStar;
}
