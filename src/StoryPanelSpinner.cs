/*
 * Arranges a set of UI panels evenly on a circle around this object's vertical axis and turns the
 * whole ring so one panel, the current slot, faces front. RefreshPanels lays out the positions;
 * InitPanels picks the starting slot from GameSettings, snaps to it with ShowSlot and tweens the
 * ring in from far depth. Each frame Update turns scroll input, mouse drags and leftover momentum
 * into rotation, and when motion ends it snaps to the nearest slot through
 * CalculateSlotFromCurrentAngle, SetSlot and ShowSlot. ShowSlot writes the slot back to
 * GameSettings and plays only that panel's movie, while LateUpdate reorders siblings by depth.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;


public class StoryPanelSpinner : MonoBehaviour
{
	/// <summary>
	/// Used both as the momentum level at or below which coasting stops and as the base amount of
	/// friction removed from momentum each frame.
	/// </summary>
	private const float slowDown = 1f;
	private const float momentumClip = 1f;
	public Camera cam;
	public GameObject emptyPanelPrefab;
	public RectTransform[] panels;
	private bool firstDown = true;
	public float size = 302f;
	private int N;
	private RectTransform[] sortedArray;
	private float radius;
	private int lastRot = -9999;
	/// <summary>
	/// Starts at a value no real notch equals, so the first SortPanels call reorders even without
	/// force.
	/// </summary>
	private int lastNotch = -9999;
	
	public enum SPINNER_CASE
	{
		STORY,
		INCEPTION,
		SIMULACRUM,
		EXCHANGE,
		MAIN,
		CREDITS
	}
	public SPINNER_CASE spinnerCase;
	public float yOffset = 0;
	public float maxMomentum = 200f;
	public bool initOnEnable = true;

	private LTDescr initialTween;

	private int _currentSlot = 0;
	int currentSlot {
		get { return _currentSlot; }
		set { _currentSlot = value; }
	}

	private float _rotation = 0f;
	/// <summary>
	/// Setting this also writes the transform's Y euler angle.
	/// </summary>
	public float rotation {
		get { return _rotation; }
		set { 
			_rotation = value;
			transform.eulerAngles = new Vector3(0f, _rotation, 0f); 
		}
	}

	LTDescr rotateTween;

	void SetRotation(float val) {
		rotation = val;
	}
	/// <summary>
	/// Counts frames: LateUpdate forces a full sort when it is 1 (the first frame), and Update
	/// replays the current movie when it is 3.
	/// </summary>
	int updateCount = 0;
	int s = 0;

	/// <summary>
	/// Pauses every panel's movie and fades every description, then plays and resets only those
	/// under panels[currentSlot], so only the front panel shows video and text.
	/// </summary>
	void PlayMovie()
	{
		if(panels.Length == 0)
			return;

		foreach(RectTransform rt in panels)
		{
			MouseOverMoviePlayer mvie = rt.GetComponentInChildren<MouseOverMoviePlayer>();
			if(mvie != null)
				mvie.PauseMovie();

			MainMenuPanel panel = rt.GetComponentInChildren<MainMenuPanel>();
			if(panel != null)
			{
				panel.desc.FadeOut();
			}
		}
		MouseOverMoviePlayer mv = panels[currentSlot].GetComponentInChildren<MouseOverMoviePlayer>();
		if(mv != null)
			mv.PlayMovie();

		MainMenuPanel pan = panels[currentSlot].GetComponentInChildren<MainMenuPanel>();
		if(pan != null)
		{
			pan.desc.Reset(false);
		}
	}

	void Awake()
	{	
		// Settings are read before OnEnable runs InitPanels, which takes its starting slot from
		// them.
		GameSettings.Read();

		RefreshPanels();
	}

	public void RefreshPanels()
	{
		N = panels.Length;
		// With two panels an empty prefab becomes a third side; with N = 2 the formula below would
		// take tan(π/2) and give a huge radius.
		if(N == 2) 
		{
			RectTransform rt = Instantiate(emptyPanelPrefab).transform as RectTransform;
			rt.SetParent(transform);
			rt.localScale = new Vector3(1f,1f,1f);
			rt.localPosition = Vector3.zero;

			List<RectTransform> newList = new List<RectTransform>(panels);
			newList.Add(rt);
			panels = newList.ToArray();

			N = panels.Length;
		}

		sortedArray = new RectTransform[panels.Length];
		
		
		if (N > 0)
		{
			panels.CopyTo(sortedArray, 0);
			if (N == 1)
			{
				radius = size;
			}
			else
			{
				// Apothem of a regular N-gon with side size: for size 302 and N = 4, 151 /
				// tan(45°) = 151.
				radius = (size / 2.0f) / Mathf.Tan(Mathf.PI / N);
			}
			if (radius < 1)
				radius = 1;
			for (int a = 0; a < N; a++)
			{
				float x, z, turn;
				// Panel a sits at a·360/N degrees on the XZ circle, e.g. for N = 4 panel 1 lands
				// at (0, 0, radius).
				float theta = ((float)a * 2.0f * Mathf.PI / N);
				turn = theta + Mathf.PI / 2.0f;
				
				float startTurn = -Mathf.PI / 2.0f - (2.0f * (float)a * 2 * Mathf.PI / N);
				
				x = radius * Mathf.Cos(theta);
				z = radius * Mathf.Sin(theta);

				panels[a].anchoredPosition3D = new Vector3(x, 0f, z);
				// Each panel is turned by -90° minus its own angle, so all keep the same
				// orientation relative to their radius.
				panels[a].transform.localEulerAngles = new Vector3(0f,-90.0f - ((float)a * 2.0f * (float)Mathf.PI / N)*Mathf.Rad2Deg,0f);
			}
		}
	}

	public void InitPanels(int cs = -1) 
	{
		// A cs of -1 takes the slot stored for this spinnerCase; CREDITS always starts at 0.
		if(cs == -1) {
			if(spinnerCase == SPINNER_CASE.MAIN) {
				currentSlot = GameSettings.mainMenuPanel;
			}
			else if(spinnerCase == SPINNER_CASE.STORY) {
				currentSlot = GameSettings.storyPanel;		
			}
			else if(spinnerCase == SPINNER_CASE.INCEPTION) {
				currentSlot = GameSettings.inceptionPanel;
				if(currentSlot <= 4)
					currentSlot = 2;
				else 
					currentSlot = 6;
			}
			else if(spinnerCase == SPINNER_CASE.SIMULACRUM) {
				currentSlot = GameSettings.simulacrumPanel;
			}
			else if(spinnerCase == SPINNER_CASE.EXCHANGE) {
				currentSlot = GameSettings.exchangePanel;
			}
			else if(spinnerCase == SPINNER_CASE.CREDITS) {
				currentSlot = 0;
			}
		}
		else {
			currentSlot = cs;
		}

		// Clamps the slot to 0..N-1, and to 0 when there are no panels.
		if(currentSlot < 0)
			currentSlot = 0;
		else if(currentSlot > N - 1) {
			currentSlot = N - 1;
			if(currentSlot < 0)
				currentSlot = 0;
		}

		if(N > 0)
		{
			ShowSlot(currentSlot, 0f);
			SortPanels(true);
			
			if(initialTween != null)
				initialTween.cancel(gameObject);

			// The ring eases from depth 10000 to radius - 240 over 1.5 s; the next line puts it at
			// the start depth at once rather than leaving it where it was.
			initialTween = LeanTween.value(gameObject, SetPos, 10000f, radius - 240f, 1.5f).setEase(LeanTweenType.easeOutExpo);
			(transform as RectTransform).anchoredPosition3D = new Vector3(0f, yOffset, 10000f);
		}

		// Clears drag and momentum state so a re-enabled spinner neither coasts nor treats the
		// next press as a continued drag.
		momentum = 0f;
		lastInputMousePosition = Vector3.zero;
		lastLastMousePosition = Vector3.zero;
		firstDown = true;
	}

	void OnEnable()
	{
		if(initOnEnable)
			InitPanels();
	}

	void SetPos(float val)
	{
		(transform as RectTransform).anchoredPosition3D = new Vector3(0f, yOffset, val);
	}

	public void SetSlot(int slot)
	{
		// Wraps an out-of-range slot onto the ring: for N = 5, 7 becomes 2 and -2 becomes 5 - 2 =
		// 3.
		currentSlot = slot;

		if (currentSlot > N - 1)
		{
			currentSlot = currentSlot % N;
		}		
		else if (currentSlot < 0)
		{
			currentSlot = N - Mathf.Abs(currentSlot) % N;
		}
	}

	public void DecrementSlot()
	{
		DecrementSlot(-1f);
	}

	public void IncrementSlot()
	{
		IncrementSlot(-1f);
	}

	public void DecrementSlot(float time)
	{
		int fromCurrentSlot = CalculateSlotFromCurrentAngle(transform.eulerAngles.y * Mathf.Deg2Rad);
		
		// diff is how many steps currentSlot already leads the slot on screen in the increasing
		// direction, wrapping round N: for N = 8, currentSlot 1 and fromCurrentSlot 7 give 8 - 7 +
		// 1 = 2.
		int diff = currentSlot >= fromCurrentSlot ? (currentSlot - fromCurrentSlot) : (N - fromCurrentSlot + currentSlot);
		
		// Limits how far currentSlot may run ahead of the angle on screen: the step goes ahead
		// only while diff < max(1, N/2 - 1), e.g. 0..2 for N = 8 and 0 for N = 3.
		if(diff >= Mathf.Max(1, N / 2 - 1))
			return;

		// While coasting, momentum is dropped and stepping restarts from the slot on screen.
		if(Mathf.Abs(momentum) > slowDown) {
			momentum = 0f;
			SetSlot(fromCurrentSlot);			
		}
		currentSlot++;
		if (currentSlot > N - 1)
		{
			currentSlot = 0;
		}
		// A negative time means ShowSlot's default of 0.6 s.
		if(time >= 0f)
			ShowSlot(currentSlot, time);
		else
			ShowSlot(currentSlot);
	}

	public void IncrementSlot(float time)
	{		
		int fromCurrentSlot = CalculateSlotFromCurrentAngle(transform.eulerAngles.y * Mathf.Deg2Rad);

		// Mirror of DecrementSlot's lead, measured in the decreasing direction.
		int diff = currentSlot <= fromCurrentSlot ? (fromCurrentSlot - currentSlot) : (N - currentSlot + fromCurrentSlot);

		if(diff >= Mathf.Max(1, N / 2 - 1))
			return;

		if(Mathf.Abs(momentum) > slowDown) {
			momentum = 0f;
			SetSlot(fromCurrentSlot);			
		}		
		currentSlot--;
		if (currentSlot < 0)
		{
			currentSlot = N - 1;
		}

		if(time >= 0f)
			ShowSlot(currentSlot, time);
		else
			ShowSlot(currentSlot);
	}

	/// <summary>
	/// Discards any opposite (negative) momentum, then adds 95 up to maxMomentum; Update turns
	/// positive momentum into negative Y steps.
	/// </summary>
	public void KickIncrement(){
		if(momentum < 0f)
			momentum = 0f;
		momentum += 95f;
		if(momentum > maxMomentum)
			momentum = maxMomentum;
	}
	

	public void KickDecrement(){
		if(momentum > 0f)
			momentum = 0f;
		momentum -= 95f;
		if(momentum < -maxMomentum)
			momentum = -maxMomentum;
	}
	

	public void ShowSlot(int slot, float time = .6f)
	{
		// For N = 4 and slot 1 this is 90 + 90 + 0.01 = 180.01°; CalculateSlotFromCurrentAngle
		// maps it back to 1.
		float angle = ((2 * slot * Mathf.PI / N) * Mathf.Rad2Deg) + 90f + 0.01f;

		if(rotateTween != null) {
			rotateTween.cancel(gameObject);
			rotateTween = null;
		}

		// A time of 0, as InitPanels passes, snaps at once; otherwise the tween runs until
		// finished or until a drag in Update cancels it.
		if(time == 0f) 
			transform.eulerAngles = new Vector3(0f, angle, 0f);
		else
			rotateTween = LeanTween.rotateY(gameObject, angle, time).setEase(LeanTweenType.easeOutQuad);

		if(spinnerCase == SPINNER_CASE.MAIN) {
			GameSettings.mainMenuPanel = slot;
		}
		else if(spinnerCase == SPINNER_CASE.STORY) {
			GameSettings.storyPanel = slot;
		}
		else if(spinnerCase == SPINNER_CASE.INCEPTION) {
			GameSettings.inceptionPanel = slot;
		}
		else if(spinnerCase == SPINNER_CASE.SIMULACRUM) {
			GameSettings.simulacrumPanel = slot;
		}
		else if(spinnerCase == SPINNER_CASE.EXCHANGE) {
			GameSettings.exchangePanel = slot;
		}

		// Settings are written on every ShowSlot, including each scroll step.
		GameSettings.Write();

		PlayMovie();
	}

	private int CalculateSlotFromCurrentAngle(float angle)
	{
		// For N = 4 and π rad this is round(4·(π/2)/2π) = 1; angles under 90° give negatives that
		// get N added, so 0 rad gives -1 and then 3.
		int slot = Mathf.RoundToInt(N * (angle - Mathf.PI/2f)/2f/Mathf.PI);
		if (slot < 0) {
			slot = N + slot;
		}
		return slot;
	}

	void Update()
	{
		// When the reported cursor position has not moved, the tracked position is advanced by the
		// raw mouse axes instead.
		if(lastInputMousePosition == Input.mousePosition)
		{
			mousePosition += new Vector3(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
		}
		else
		{
			mousePosition = Input.mousePosition;
		}

		lastInputMousePosition = Input.mousePosition;

		if(updateCount == 3)
			PlayMovie();

		float mouseScroll = Input.GetAxis("Mouse ScrollWheel");
		if (mouseScroll > 0f) {
			IncrementSlot();
		} else if (mouseScroll < 0f) {
			DecrementSlot();
		}
		
		if(Input.GetMouseButton(0))
		{

            PointerEventData pointer = new PointerEventData(EventSystem.current);
            pointer.position = mousePosition;

            List<RaycastResult> raycastResults = new List<RaycastResult>();
			EventSystem.current.RaycastAll(pointer, raycastResults);
			bool spnr = false;
			// A drag starts only if some hit is tagged SpinnerPanel (not named LaunchButton) and
			// none is tagged RotateControl; once firstDown is false it continues whatever is under
			// the cursor.
			foreach(RaycastResult rr in raycastResults)
			{

				if(rr.gameObject.tag == "SpinnerPanel" && rr.gameObject.name != "LaunchButton") {
					spnr = true;
				}

				if(rr.gameObject.tag == "RotateControl") {
					spnr = false;
					break;
				}
			}

			if(spnr || !firstDown)
			{

				if(rotateTween != null)
				{
					rotateTween.cancel(gameObject);
					rotateTween = null;
				}

				Vector3 v = mousePosition;

				Vector3 p = cam.ScreenToWorldPoint(new Vector3(v.x, v.y, -cam.transform.position.z));
				
				
				// The cursor's world point relative to the ring gives mAngle through Atan2 with
				// the x part scaled by 25; the first press stores the starting yaw and angle so
				// the ring turns by the change in mAngle.
				float my = p.x - transform.position.x;
				float mx = p.z + transform.position.z;
				float mAngle = Mathf.Atan2(mx,my*25f);

				if(firstDown) {
					startY = transform.eulerAngles.y;
					startA = mAngle * Mathf.Rad2Deg;
					firstDown = false;
				}

				transform.eulerAngles = new Vector3(0f, startY + (mAngle * Mathf.Rad2Deg) - startA, 0f);
				
			}
			
			lastLastMousePosition = lastMousePosition;
			lastMousePosition = mousePosition;
		}
		else
		{
			if(!firstDown)
			{
				firstDown = true;

				// On release, the horizontal distance the cursor covered over the last two drag
				// frames becomes momentum, clamped to ±maxMomentum; an almost still release snaps
				// straight to the nearest slot.
				Vector3 v = mousePosition - lastLastMousePosition;

				momentum = v.x;
				if(momentum > maxMomentum)
					momentum = maxMomentum;
				else if(momentum < -maxMomentum)
					momentum = -maxMomentum;

				if(Mathf.Abs(momentum) <= slowDown)
				{
					SetSlot(CalculateSlotFromCurrentAngle(transform.eulerAngles.y*Mathf.Deg2Rad));
					ShowSlot(currentSlot);
				}
			}
		}
		
		if(momentum > slowDown)
		{
			// Friction grows with speed: at 200 of a maxMomentum of 200 it removes 1, at 100 it
			// removes 0.75; each frame the ring turns -momentum/75 degrees, e.g. -2° at 150.
			momentum -= slowDown * (.5f + (Mathf.Abs(momentum)/maxMomentum * .5f));
			if(momentum <= slowDown)
			{
				momentum = 0f;

				SetSlot(CalculateSlotFromCurrentAngle(transform.eulerAngles.y*Mathf.Deg2Rad));
				ShowSlot(currentSlot);
			}
			else {
				float spinValue = -momentum/75f;
				
				transform.Rotate(0f, spinValue, 0f);
			
			}
		}
		else if(momentum < -slowDown)
		{
			momentum += slowDown * (.5f + (Mathf.Abs(momentum)/maxMomentum * .5f));
			if(momentum >= -slowDown)
			{
				momentum = 0f;

				SetSlot(CalculateSlotFromCurrentAngle(transform.eulerAngles.y*Mathf.Deg2Rad));
				ShowSlot(currentSlot);
			}
			
			else {
				float spinValue = -momentum/75f;
				
				transform.Rotate(0f, spinValue, 0f);

			}
		}

		updateCount++;
	}
	

	Vector3 mousePosition;
	Vector3 lastInputMousePosition; 
	float momentum = 0f;
	Vector3 lastMousePosition;
	Vector3 lastLastMousePosition;

	float startY;
	float startA;


	void LateUpdate()
	{
		if(panels.Length == 0)
			return;

		// The first frame forces a sort; later frames sort only when the yaw crosses a notch.
		if(updateCount == 1)
			SortPanels(true);
		else
			SortPanels();
	}



	void SortPanels(bool force = false)
	{
		
		// A notch is half the gap between panels in whole degrees, e.g. 22 for N = 8, so the ring
		// is re-sorted about twice per panel passed.
		int onNotch = Mathf.FloorToInt(360f / N / 2f);
						
		int curRot = (int)transform.eulerAngles.y;
		
		int curNotch = curRot / onNotch;
		
		if(force || curNotch != lastNotch)
		{
			lastNotch = curNotch;

			// Panels with larger world z come first and get lower sibling indices, so they are
			// drawn behind those with smaller z.
			System.Array.Sort(sortedArray, delegate(RectTransform rect1, RectTransform rect2) { return rect2.position.z.CompareTo( rect1.position.z ); });
			
			for(int i = 0; i < sortedArray.Length; i++)
			{
				RectTransform rt = sortedArray[i];							
				// The index is set only when it differs, leaving the hierarchy alone otherwise.
				if(rt.GetSiblingIndex() != i)
					rt.SetSiblingIndex(i);								
			}
		}
	}
}
