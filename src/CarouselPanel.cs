/*
 * Base for carousel slots. A panel is active only while it both has data and lies in the visible
 * window. Both setters recompute this, and Carousel reads the cached rectTransform to position and
 * sort it.
 */
using UnityEngine;

public class CarouselPanel : MonoBehaviour {
	public RectTransform rectTransform;
	
	private object _data;
	protected object data {
		get {
			return _data;
		}
		set {
			_data = value;
			gameObject.SetActive(_data != null && _rotationVisible);
		}
	}
	
	private int _dataIndex;
	private int dataIndex {
		get {
			return _dataIndex;
		}
		set {
			_dataIndex = value;
		}
	}
	
	private bool _rotationVisible;
	public bool rotationVisible {
		get {
			return _rotationVisible;
		}
		set {
			_rotationVisible = value;
			
			// SetActive is skipped when the flag already matches the active state.
			if(_rotationVisible != gameObject.activeSelf) {
				gameObject.SetActive(_data != null && _rotationVisible);
			}
		}
	}
	
	void Awake() {
		rectTransform = transform as RectTransform;
	}
	
	public virtual void SetData(int dataIndex, ICarouselPanelDataProvider dataProvider) {
		this.dataIndex = dataIndex;
	}
}
