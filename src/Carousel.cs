/*
 * Lays a fixed pool of panels around a ring and spins it so each data entry (slot) maps onto
 * whichever panel currently faces the front. The rotation property is the single entry point: it
 * clamps to the data range, turns the transform and refreshes which panels show which slots. Mouse
 * drag, scroll wheel, release momentum and tweens from ShowSlot all drive that property.
 * LateUpdate then reorders panel siblings by depth. Awake must build the panels before OnEnable's
 * InitPanels places the ring and starts its fly-in.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class Carousel : MonoBehaviour {
	/// <summary>
	/// Momentum is the horizontal cursor movement at release, clamped to ±maxMomentum. Below
	/// momentumClip the carousel snaps to a slot instead of coasting.
	/// </summary>
	private const float maxMomentum = 200.0f;
	private const float slowDown = 1.0f;
	private const float momentumClip = 1.0f;
	
	public Camera cam;
	[NonSerialized]
	public float size = 300;
	
	public GameObject panelPrefab;
	
	[NonSerialized]
	public CarouselPanel[] panels;
	public ICarouselPanelDataProvider dataProvider;
	
	[NonSerialized]
	public int PANEL_COUNT = 40;
	public float yOffset = 0;
	public Text counterText;
	
	int N;
	CarouselPanel[] sortedArray;
	float radius;
	LTDescr initialTween;
	private int _currentSlot;
	private int currentSlot {
		get {
			return _currentSlot;
		}
		set {
			_currentSlot = value;
		}
	}
	private float _rotation;
	public float rotation {
		get {
			return _rotation;
		}
		set {
			_rotation = value;
			// Upper bound is one slot step of 360/PANEL_COUNT degrees per entry after the first.
			// With 10 entries and 40 panels, max = 9 * 9 = 81 degrees.
			if(_rotation < 0.0) _rotation = 0.0f;
			float max;
			if(dataProvider == null) max = 0;
			else max = (dataProvider.GetPanelDataCount()-1)*360.0f/PANEL_COUNT;
			// With no entries max is negative, so motion stops and the ring pins at 0.
			if(max < 0.0) {
				if(momentum != 0) momentum = 0;
				if(rotateTween != null) {
					rotateTween.cancel(gameObject);
					rotateTween = null;
				}
				max = 0;
				currentSlot = 0;
			}
			// Hitting the end stops coasting and any running tween so the carousel does not keep
			// pushing against the limit.
			if(_rotation > max) {
				if(momentum != 0) momentum = 0;
				if(rotateTween != null) {
					rotateTween.cancel(gameObject);
					rotateTween = null;
				}
				_rotation = max;
				if(dataProvider != null) currentSlot = dataProvider.GetPanelDataCount()-1;
			}
			transform.eulerAngles = new Vector3(0, _rotation+90, 0);
			RefreshPanels();
		}
	}
	
	private void SetRotation(float val) {
		rotation = val;
	}
	
	
	void Awake() {
		GameSettings.Read();
		// Fewer, larger panels at bigger UI scales; uiscale 2 gives 20 panels.
		PANEL_COUNT = (int)(40.0f/GameSettings.uiscale);
		CreatePanels();
	}
	
	public void CreatePanels() {
		panels = new CarouselPanel[PANEL_COUNT];
		
		for(int i = 0; i < panels.Length; i++) {
			panels[i] = (Instantiate(panelPrefab) as GameObject).GetComponent<CarouselPanel>();
			panels[i].transform.SetParent(transform);
			
			panels[i].transform.localScale = new Vector3(1, 1, 1);
			panels[i].transform.localPosition = Vector3.zero;
			
			// A null provider leaves each panel without data, so it stays inactive until
			// RefreshPanels assigns a slot.
			panels[i].SetData(i, null);
		}
		
		N = panels.Length;
		sortedArray = new CarouselPanel[panels.Length];
		
		if(N <= 0) return;
		
		panels.CopyTo(sortedArray, 0);
		
		if(N == 1) radius = size;
		else radius = size / (2*Mathf.Tan(Mathf.PI / N));
		if(radius < 1.0f) radius = 1.0f;
		
		for(int i = 0; i < N; i++) {
			float x, z;
			
			// calculate the angle between neighbouring panels from the number of panels
			float angle = i * 2.0f * Mathf.PI / N;
			
			x = radius * Mathf.Cos(angle);
			z = radius * Mathf.Sin(angle);
			
			panels[i].rectTransform.anchoredPosition3D = new Vector3(x, 0, z);
			// Turns each panel by its own ring angle in degrees, offset by -90, so all panels
			// share the same orientation relative to the ring.
			panels[i].transform.localEulerAngles = new Vector3(0, -90 - 180.0f / Mathf.PI * i * 2.0f * Mathf.PI / N, 0);
		}
	}
	
	public void InitPanels(int cs = -1) {
		if(cs == -1) currentSlot = 0;
		else currentSlot = cs;
		if(currentSlot < 0) currentSlot = 0;
		else if(currentSlot > (dataProvider != null ? dataProvider.GetPanelDataCount()-1 : N-1)) {
			currentSlot = dataProvider != null ? dataProvider.GetPanelDataCount()-1 : N-1;
			if(currentSlot < 0) currentSlot = 0;
		}
		if(N > 0) {
			ShowSlot(currentSlot, 0);
			SortPanels(true);
			
			if(initialTween != null) initialTween.cancel(gameObject);
			// Flies the ring in along z from 10000 to just in front of its radius over 1.5
			// seconds. The position is also set immediately so the first frame already starts far
			// away.
			initialTween = LeanTween.value(gameObject, SetPos, 10000, radius-240, 1.5f).setEase(LeanTweenType.easeOutExpo);
			(transform as RectTransform).anchoredPosition3D = new Vector3(0, yOffset, 10000);
		}
	}
	
	public void Refresh(int mapid = -1) {
		momentum = 0;
		if(mapid < 0) {
			currentSlot = CalculateSlotFromCurrentAngle();
		} else {
			currentSlot = 0;
			for(int i = 0; i < dataProvider.GetPanelDataCount(); i++) {
				// Assumes provider entries are MissionHeapPanel.MapEntry. When no id matches, the
				// first slot is used.
				if((dataProvider.GetPanelData(i) as MissionHeapPanel.MapEntry).id == mapid) {
					currentSlot = i;
					break;
				}
			}
		}
		InitPanels(currentSlot);
		RefreshPanels(true);
	}
	
	int lastSlot = -1;
	
	void RefreshPanels(bool forceData = false) {
		// Local slot is recomputed from the angle and shadows the field. Work is skipped unless
		// the nearest slot changed or a refresh is forced.
		int currentSlot = CalculateSlotFromCurrentAngle();
		
		if(currentSlot != lastSlot || forceData) {
			lastSlot = currentSlot;
			
			if(counterText != null) {
				if(dataProvider != null) counterText.text = (currentSlot+1)+"/"+dataProvider.GetPanelDataCount();
				else counterText.text = string.Empty;
			}
			
			for(int i = 0; i < panels.Length; i++) {
				RefreshPanel(currentSlot, i, forceData);
			}
		}
	}
	
	void RefreshPanel(int currentSlot, int pn, bool forceData) {
		// Panel currentSlot % count faces the front, because panel i sits at i steps around the
		// ring and slot s rotates s steps. Each other panel shows the slot at its wrapped distance
		// from that one. With 40 panels and slot 45, panel 5 is in front and panel 3 shows slot
		// 43.
		int startForays = currentSlot % panels.Length;
		int nslot = currentSlot + GetSlotDistance(startForays, pn);
		// Only slots within round(4/uiscale) of the front are shown, which is four on each side at
		// scale 1. Negative slots are hidden.
		if(nslot < 0 || Mathf.Abs(nslot-currentSlot) > Mathf.RoundToInt(4.0f/GameSettings.uiscale)) {
			panels[pn].rotationVisible = false;
		} else {
			// Data is loaded when a panel comes into view. A panel that stays visible keeps its
			// data unless the refresh is forced.
			if(!panels[pn].rotationVisible) {
				panels[pn].rotationVisible = true;
				panels[pn].SetData(nslot, dataProvider);
			} else {
				if(forceData) {
					panels[pn].SetData(nslot, dataProvider);
				}
			}
		}
	}
	
	int GetSlotDistance(int s0, int s1) {
		// Wraps the index difference into about half the ring either way. With 40 panels, s0 = 38
		// and s1 = 2 give r = -36, returned as 4.
		int r = s1-s0;
		if(r > panels.Length/2) return -panels.Length+r;
		else if(r < -panels.Length/2) return panels.Length+r;
		return r;
	}
	
	void OnEnable() {
		InitPanels();
	}
	
	void SetPos(float val) {
		(transform as RectTransform).anchoredPosition3D = new Vector3(0, yOffset, val);
	}
	
	public void SetSlot(int slot) {
		currentSlot = slot;
		if(currentSlot < 0) currentSlot = 0;
	}
	
	public void MoveSlot(int amt) {
		// Stopping a coast first re-bases currentSlot on the angle actually shown, so the step
		// counts from the visible entry.
		if(Mathf.Abs(momentum) > momentumClip) {
			momentum = 0;
			SetSlot(CalculateSlotFromCurrentAngle());
		}
		
		currentSlot += amt;
		if(currentSlot < 0) currentSlot = 0;
		// Requires dataProvider to be set.
		if(currentSlot >= dataProvider.GetPanelDataCount()) currentSlot = dataProvider.GetPanelDataCount()-1;
		// Single steps animate. Larger jumps land instantly and force data reloads, since many
		// panels change slot at once.
		if(Mathf.Abs(amt) <= 1) ShowSlot(currentSlot, 0.15f);
		else {
			ShowSlot(currentSlot, 0);
			RefreshPanels(true);
		}
	}
	
	public void IncrementSlot() {
		if(Mathf.Abs(momentum) > momentumClip) {
			momentum = 0;
			SetSlot(CalculateSlotFromCurrentAngle());
		}
		
		currentSlot++;
		if(currentSlot >= dataProvider.GetPanelDataCount()) currentSlot = dataProvider.GetPanelDataCount()-1;
		ShowSlot(currentSlot, 0.15f);
	}
	
	public void DecrementSlot() {
		if(Mathf.Abs(momentum) > momentumClip) {
			momentum = 0;
			SetSlot(CalculateSlotFromCurrentAngle());
		}
		
		currentSlot--;
		if(currentSlot < 0) currentSlot = 0;
		ShowSlot(currentSlot, 0.15f);
	}
	
	LTDescr rotateTween;
	
	public void ShowSlot(int slot, float time = 0.15f) {
		// Target angle in degrees is slot * 360/N, plus 0.01.
		float a = slot * 2.0f * Mathf.PI / N * Mathf.Rad2Deg + 0.01f;
		
		if(rotateTween != null) {
			rotateTween.cancel(gameObject);
			rotateTween = null;
		}
		
		if(time == 0) {
			rotation = a;
		} else {
			// The tween writes through SetRotation, so every frame still passes the clamping
			// setter.
			rotateTween = LeanTween.value(gameObject, SetRotation, rotation, a, time).setEase(LeanTweenType.easeOutQuad);
			
		}
		GameSettings.Write();
	}
	
	int CalculateSlotFromCurrentAngle() {
		return CalculateSlotFromCurrentAngle(rotation * Mathf.Deg2Rad);
	}
	
	int CalculateSlotFromCurrentAngle(float angle) {
		// Rounds to the nearest slot. With N = 40 and rotation 13.6 degrees, 40 * 13.6 / 360 ≈
		// 1.51, which gives slot 2.
		int slot = Mathf.RoundToInt(N*angle/(Mathf.PI*2.0f));
		return slot;
	}
	
	int updateCount = 0;
	
	int s = 0;
	
	Vector3 mousePosition;
	Vector3 lastInputMousePosition;
	
	float momentum;
	Vector3 lastMousePosition;
	Vector3 lastLastMousePosition;
	float startY;
	float startA;
	bool firstDown = true;
	
	void Update() {
		// When the reported cursor has not moved, raw Mouse X/Y deltas are accumulated instead, so
		// movement still registers.
		if(lastInputMousePosition == Input.mousePosition) {
			mousePosition = mousePosition + new Vector3(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
		} else {
			mousePosition = Input.mousePosition;
		}
		lastInputMousePosition = Input.mousePosition;
		
		float scroll = Input.GetAxis("Mouse ScrollWheel");
		if(scroll > 0.0f) {
			DecrementSlot();
		} else if(scroll < 0.0f) {
			IncrementSlot();
		}
		
		if(Input.GetMouseButton(0)) {
			PointerEventData eventData = new PointerEventData(EventSystem.current);
			eventData.position = mousePosition;
			List<RaycastResult> results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(eventData, results);
			bool valid = false;
			foreach(RaycastResult b in results) {
				// A drag starts only on a SpinnerPanel-tagged hit other than LaunchButton. Any
				// RotateControl hit vetoes it. Once started, the drag continues whatever lies
				// under the cursor.
				if(b.gameObject.tag == "SpinnerPanel" && b.gameObject.name != "LaunchButton") valid = true;
				if(b.gameObject.tag == "RotateControl") {
					valid = false;
					break;
				}
			}
			if(valid || !firstDown) {
				if(rotateTween != null) {
					rotateTween.cancel(gameObject);
					rotateTween = null;
				}
				
				Vector3 v = mousePosition;
				v = cam.ScreenToWorldPoint(new Vector3(v.x, v.y, -cam.transform.position.z));
				float x = v.x-transform.position.x;
				float y = v.z+transform.position.z;
				// Horizontal offset is scaled by 25 before taking the angle. Rotation then follows
				// the change in this angle since the press.
				float angle = Mathf.Atan2(y, x*25f);
				if(firstDown) {
					startY = rotation;
					startA = angle*Mathf.Rad2Deg;
					firstDown = false;
				}
				
				rotation = startY+angle*Mathf.Rad2Deg - startA;
			}
			lastLastMousePosition = lastMousePosition;
			lastMousePosition = mousePosition;
		} else {
			if(!firstDown) {
				firstDown = true;
				// Release momentum is the horizontal cursor movement between the release position
				// and the position two frames earlier.
				Vector3 dif = mousePosition-lastLastMousePosition;
				momentum = dif.x;
				if(momentum > maxMomentum) momentum = maxMomentum;
				else if(momentum < -maxMomentum) momentum = -maxMomentum;
				
				if(Mathf.Abs(momentum) <= momentumClip) {
					SetSlot(CalculateSlotFromCurrentAngle());
					ShowSlot(currentSlot, 0.15f);
				}
			}
		}
		
		if(momentum > momentumClip) {
			// Decay per frame ranges from 0.5 at low momentum to 1.0 at the maximum. At 200, the
			// ring turns 200/75 ≈ 2.67 degrees that frame.
			momentum -= slowDown*(0.5f+(Mathf.Abs(momentum)/maxMomentum)*0.5f);
			if(momentum <= momentumClip) {
				momentum = 0;
				SetSlot(CalculateSlotFromCurrentAngle());
				ShowSlot(currentSlot, 0.15f);
			} else {
				rotation += -momentum/75.0f;
			}
		} else if(momentum < -momentumClip) {
			momentum += slowDown*(0.5f+(Mathf.Abs(momentum)/maxMomentum)*0.5f);
			if(momentum >= -momentumClip) {
				momentum = 0;
				SetSlot(CalculateSlotFromCurrentAngle());
				ShowSlot(currentSlot, 0.15f);
			} else {
				rotation += -momentum/75.0f;
			}
		}
		
		// Counts frames so LateUpdate can force a full sort on the first one.
		updateCount++;
	}
	
	void LateUpdate() {
		if(panels.Length == 0) return;
		
		if(updateCount == 1) {
			SortPanels(true);
		} else {
			SortPanels();
		}
	}
	int lastNotch = -9999;
	void SortPanels(bool force = false) {
		// Re-sorting happens only when the whole-degree rotation crosses a half-slot notch. For N
		// = 40 the notch is floor(4.5) = 4 degrees.
		int angle = Mathf.FloorToInt(360.0f/N/2.0f);
		int a = (int)rotation;
		
		int c = a/angle;
		if(force || c != lastNotch) {
			lastNotch = c;
			
			// Sorts by world z, farthest first, so nearer panels become later siblings and draw on
			// top.
			Array.Sort(sortedArray, delegate(CarouselPanel rect1, CarouselPanel rect2) {
				Vector3 p = rect2.rectTransform.position;
				return p.z.CompareTo(rect1.rectTransform.position.z);
			});
			
			for(int i = 0; i < sortedArray.Length; i++) {
				CarouselPanel rect = sortedArray[i];
				if(rect.rectTransform.GetSiblingIndex() != i) {
					rect.rectTransform.SetSiblingIndex(i);
				}
			}
		}
	}
}
