/*
 * A reusable message dialog. It shows either an OK button or Yes/No buttons, and it passes the
 * stored data back through an optional callback before hiding itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShipBrowserModalPanel : MonoBehaviour {

	public Text messageText;
	public Button okButton;
	public Button yesButton;
	public Button noButton;
	
	/// <summary>
	/// The callback and its data stay stored until the next ShowMessage call replaces them.
	/// </summary>
	private ShipBrowserModalPanel.Callback callback;
	private object callbackData;
	
	public delegate void Callback(int state, object data);
	
	public enum DIALOG_MODE { OK, YESNO };
	public void ShowMessage(string message, ShipBrowserModalPanel.DIALOG_MODE mode){
		// This overload stores a null callback, so the buttons only close the dialog.
		ShowMessage(message, mode, null, null);
	}
	public void ShowMessage(string message, ShipBrowserModalPanel.DIALOG_MODE mode, object callbackData, Callback callback){
		this.callback = callback;
		this.callbackData = callbackData;
		this.gameObject.SetActive(true);
		messageText.text = message;
		// Modes other than OK and YESNO leave the button visibility as it was.
		if(mode == DIALOG_MODE.OK){
			okButton.gameObject.SetActive(true);
			yesButton.gameObject.SetActive(false);
			noButton.gameObject.SetActive(false);
		} else if(mode == DIALOG_MODE.YESNO) {
			okButton.gameObject.SetActive(false);
			yesButton.gameObject.SetActive(true);
			noButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// OK and Yes both report state 1, and No reports 0. The callback runs before the dialog is
	/// deactivated.
	/// </summary>
	public void OnOkCalled(){
		if(callback != null){
			callback(1, callbackData);
		}
		gameObject.SetActive(false);
	}
	public void OnYesCalled(){
		if(callback != null){
			callback(1, callbackData);
		}
		gameObject.SetActive(false);
	}
	public void OnNoCalled(){
		if(callback != null){
			callback(0, callbackData);
		}
		gameObject.SetActive(false);
	}

}
