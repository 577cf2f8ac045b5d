/*
 * Same pattern as the exchange panel, for MissionSimulacrumPanel entries. SetData passes the entry
 * and provider to the main box, and the data setter controls whether the panel is active.
 * Disabling clears the texture flag and hides the sub-panels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CarouselSimulacrumPanel : CarouselPanel {
	MissionSimulacrumPanel msp;
	public MissionSimulacrumBox mainPanel;
	public MissionSimulacrumDetailPanel detailsPanel;
	public MissionSimulacrumTimesPanel timesPanel;
	public MissionSimulacrumReportPanel reportPanel;
	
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
			msp = dataProvider as MissionSimulacrumPanel;
			
			object data = dataProvider.GetPanelData(dataIndex);
			if(data == null) this.data = null;
		
			else {
				if(data is MissionSimulacrumPanel.MapEntry) {
					this.data = data as MissionSimulacrumPanel.MapEntry;
				}
				
				mainPanel.missionSimulacrumPanel = msp;
				mainPanel.mapEntry = this.data as MissionSimulacrumPanel.MapEntry;
			}
		}
	}
}
