/*
 * Shows one waypoint of a patrol route as a numbered marker with a line to the next waypoint. The
 * token keeps a reference to the route's shared coordinate list and its own index in it, so
 * SetNumber must be called before SetLocation, UpdateLinkLine or DestroyToken. Moving the token
 * writes the new cell back into that list and asks the manager to redraw the lines.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PatrolCoordinateToken : MonoBehaviour {
	private List<IntPair> patrolCoordinates;
	private int number;
	private PatrolTokensManager manager;
	private Text inGameText;
	private UILine linkLine;

	public int gameSpaceX{
		// Grid column under the token: the world position divided by GRID_SIZE, truncated.
		get{return (int)(transform.position.x/GameSpace.GRID_SIZE);}
	}
	public int gameSpaceY{
		get{return (int)(transform.position.y/GameSpace.GRID_SIZE);}
	}

	public void Awake()
	{
		GameSpace.instance.patrolTokens.Add(this);
	}

	public void Update()
	{
		if(inGameText != null)
		{
			inGameText.rectTransform.localPosition = transform.position + new Vector3(5f, -5f, 0f);
		}
	}

	private void SetInGameText(string val)
	{
		if(inGameText == null)
		{
			inGameText = (Text)Instantiate(GameSpace.instance.inGameTextPrefab);
			inGameText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);
			inGameText.text = string.Empty;
			inGameText.color = Color.white;
		}

		inGameText.text = val;
	}

	public void SetNumber(PatrolTokensManager manager, List<IntPair> patrolCoordinates, int number)
	{
		this.patrolCoordinates = patrolCoordinates;
		this.number = number;
		this.manager = manager;

		IntPair p = patrolCoordinates[number];
		transform.position = new Vector3(p.x*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF , p.y*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, transform.position.z);

		// The label is one-based, so index 0 shows "1".
		SetInGameText((number+1).ToString());
	}

	public void SetLocation(int gsx, int gsy)
	{
		// Clamps to the map so the stored waypoint is always a valid cell.
		if(gsx < 0)
			gsx = 0;
		if(gsy < 0)
			gsy = 0;
		if(gsx > GameSpace.GRID_WIDTH - 1)
			gsx = GameSpace.GRID_WIDTH - 1;
		if(gsy > GameSpace.GRID_HEIGHT - 1)
			gsy = GameSpace.GRID_HEIGHT - 1;

		transform.position = new Vector3(gsx*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF , gsy*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, transform.position.z);

		patrolCoordinates[number] = new IntPair(gsx, gsy);

		manager.RefreshLines();
	}

	public void UpdateLinkLine()
	{
		Vector2 p1 = new Vector2( transform.position.x,  transform.position.y);

		int numph = number+1;
		// Wraps to the first waypoint after the last one: with 4 waypoints, token 3 links to index
		// 0, closing the loop.
		if(numph > patrolCoordinates.Count - 1)
		{
			numph = 0;
		}
		IntPair p = patrolCoordinates[numph];
		Vector2 p2 = new Vector2( p.x*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF,  p.y*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);


		if(linkLine == null)
		{
			linkLine = Instantiate(GameSpace.instance.uiLinePrefab).GetComponent<UILine>();
		}
		linkLine.SetPositions(p1, p2);

	}

	public void DestroyToken(bool removeNumber = false)
	{
		// Removing an entry shifts later waypoints down one index, and other tokens keep their old
		// number until SetNumber is called again.
		if(removeNumber)
			patrolCoordinates.RemoveAt(number);

		GameSpace.instance.patrolTokens.Remove(this);

	
		if(linkLine != null)
		{
			linkLine.gameObject.SetActive(false);
			Destroy(linkLine.gameObject);
		}

		
		if(inGameText != null)
		{
			inGameText.gameObject.SetActive(false);
			Destroy(inGameText.gameObject);
		}

		gameObject.SetActive(false);
		Destroy(gameObject);
	}
	
}
