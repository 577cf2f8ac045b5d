/*
 * Shows a RawImage's looping MovieTexture as a still frame until it is played. Awake starts it and
 * Start pauses it. Update plays it again once it is ready and pauses it on the second update after
 * that, so at least one frame is drawn. PlayMovie and PauseMovie then control it, and both skip a
 * null movie.
 */
using UnityEngine;
using UnityEngine.UI;

public class MouseOverMoviePlayer : MonoBehaviour {
	MovieTexture movie;
	int updateCount;
	bool played;

	void Awake ()
	{
		movie = ((RawImage) GetComponent<RawImage>()).texture as MovieTexture;
		movie.loop = true;
		movie.Play();
	}

	void Start ()
	{
		movie.Pause();
	}

	void Update ()
	{
        if (!played && movie.isReadyToPlay)
        {
            movie.Play();
            played = true;
        }
        if (played)
        {
            updateCount++;
            // The counter keeps growing after 2, so this pause happens once only.
            if (updateCount == 2)
            {
                movie.Pause();
            }
        }
	}

	public void PauseMovie()
	{
		if (movie != null)
		{
			movie.Pause();
		}
	}

	public void PlayMovie()
	{
		if (movie != null)
		{
			movie.Play();
		}
	}
}
