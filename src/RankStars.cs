/*
 * Shows a rank as a row of star objects, each either full, empty or hidden, and remembers the star
 * count for later lookups.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class RankStars : MonoBehaviour {

   /// <summary>
   /// Example with 5 stars, starQ 2 and maxStars 4: indices 0 and 1 are full, 2 and 3 are empty, 4
   /// is hidden. Any negative maxStars, including the default, means all slots.
   /// </summary>
   public void SetStars( int starQ, int maxStars = -10, bool hideTheRest = false) {

        m_StarQ = starQ;

        // m_StarQ is stored even when there are no star objects.
        if ( rankStars == null ) return;

        if ( maxStars < 0 ) maxStars = rankStars.Length;

        for ( int x = 0; x < rankStars.Length; ++x ) {
            GameObject starGo = rankStars[ x ];

            if ( x < starQ ) {
                starGo.SetActive( true );
                starGo.GetComponent<Image>().sprite = imgFullStar;
            } else {
                if ( hideTheRest ) {
                    starGo.SetActive( false );
                } else {
                    if ( x < maxStars ) {

                        starGo.SetActive( true );
                        starGo.GetComponent<Image>().sprite = imgEmptyStar;

                    } else {
                        starGo.SetActive( false );
                    }
                }
            }
        }

    }

    /// <summary>
    /// Returns the star at index m_StarQ, clamped to the last slot; with 5 of 5 stars it returns
    /// index 4, with 0 stars index 0.
    /// </summary>
    public GameObject GetNextActiveStar() {
        int curActiveStarIndex = m_StarQ - 1;
        int nextActiveStarIndex = Mathf.Min( rankStars.Length - 1, curActiveStarIndex + 1 );

        return rankStars[ nextActiveStarIndex ];
    }
}
