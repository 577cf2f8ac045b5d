/*
 * Carousel panel that shows one MissionHeapPanel.MapEntry. SetData fetches the entry for its index
 * and hands it, together with the provider, to the main box. Assigning the inherited data property
 * also decides whether the panel is active. Disabling resets the box's texture flag and hides the
 * detail, times and report sub-panels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CarouselExchangePanel : CarouselPanel {
	MissionHeapPanel mhp;
	public MissionHeapBox mainPanel;
	public MissionHeapDetailPanel detailsPanel;
	public MissionHeapTimesPanel timesPanel;
	public MissionHeapReportPanel reportPanel;
	
	public Image detailsButtonBackground;
	public Image detailsButtonHighlight;
	public Image detailsButtonBorder;
	
	void OnDisable() {
		mainPanel.assignedTexture = false;
		
		detailsPanel.Hide();
		timesPanel.Hide();
		reportPanel.Hide();
	}
	
	public override void SetData(int dataIndex, ICarouselPanelDataProvider dataProvider) {
		
		base.SetData(dataIndex, dataProvider);
		
		if(dataProvider == null) {
			data = null;
		} else {
			mhp = dataProvider as MissionHeapPanel;
			
			// This local shadows the inherited property; this.data is the property whose setter
			// shows or hides the panel.
			object data = dataProvider.GetPanelData(dataIndex);
			if(data == null) this.data = null;
		
			else {
				if(data is MissionHeapPanel.MapEntry) {
					this.data = data as MissionHeapPanel.MapEntry;
				}
				
				mainPanel.missionHeapPanel = mhp;
				mainPanel.mapEntry = this.data as MissionHeapPanel.MapEntry;
			}
		}
	}
	
	public void SetMissionStatusColor(int status) {
		// Status 0 and 1 each select their own palette for the details button. Any other value
		// uses the third palette.
		if(status == 0) {
			Color color;
			ColorUtility.TryParseHtmlString("#323232FF", out color);
			detailsButtonBackground.color = color;
			ColorUtility.TryParseHtmlString("#888888FF", out color);
			detailsButtonHighlight.color = color;
			ColorUtility.TryParseHtmlString("#797979FF", out color);
			detailsButtonBorder.color = color;
		} else if(status == 1) {
			Color color;
			ColorUtility.TryParseHtmlString("#232300FF", out color);
			detailsButtonBackground.color = color;
			ColorUtility.TryParseHtmlString("#959500FF", out color);
			detailsButtonHighlight.color = color;
			ColorUtility.TryParseHtmlString("#616100FF", out color);
			detailsButtonBorder.color = color;
		} else {
			Color color;
			ColorUtility.TryParseHtmlString("#0A3D03FF", out color);
			detailsButtonBackground.color = color;
			ColorUtility.TryParseHtmlString("#479737FF", out color);
			detailsButtonHighlight.color = color;
			ColorUtility.TryParseHtmlString("#036510FF", out color);
			detailsButtonBorder.color = color;
		}
	}
}
