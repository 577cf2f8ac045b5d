/*
 * Lists cached online missions as a table of rows and shows details for the one the player picks.
 * Enabling the panel or calling Refresh clears the selection and starts a query on
 * SimulacrumOnlineCache. Update waits until that query is no longer pending, then rebuilds the
 * rows from its records. A row calls SetRow, which hashes the mission code into a GUID and uses
 * that GUID to drive the preview, score table, rating widget and load-saved button.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using ICSharpCode.SharpZipLib.Zip;
using System;

public class OnlinePanel : MonoBehaviour
{
	public GameObject onlineCacheRowPrefab;
	public MissionMakerManager missionMakerManager;
	public Transform tableContent;
	public ScoreTable scoreTable;
	public GameObject launchButton;
	public GameObject loadSavedMissionButton;
	public LoadGamePanel loadGamePanel;
	public RatingWidget ratingWidget;

	List<SimulacrumOnlineCacheRow> rows;

	SimulacrumOnlineCacheRow selectedRow;
	string selectedMissionGuid;

	/// <summary>
	/// Set by Refresh and cleared by Update once the cache query finishes, so the table is rebuilt
	/// once per refresh.
	/// </summary>
	bool refreshing;

	void OnEnable()
	{
		Refresh();
	}

	public void Refresh()
	{
		ClearSelection();
		refreshing = true;
		SimulacrumOnlineCache.RetrieveRecords();
	}

	void Update()
	{
		if (refreshing && !SimulacrumOnlineCache.queryPending)
		{
			refreshing = false;
			UpdateTable();
		}
	}


	void UpdateTable()
	{
		OrderedDictionaryG<string, SimulacrumOnlineCache.Record> records = SimulacrumOnlineCache.records;

		// Destroy takes effect at the end of the frame, so the old rows disappear at the same time
		// the new ones are added.
		foreach (Transform t in tableContent)
		{
			Destroy(t.gameObject);
		}

		rows = new List<SimulacrumOnlineCacheRow>();
		int rowNumber = 0;
		foreach(KeyValuePair<string, SimulacrumOnlineCache.Record> record in records)
		{
			GameObject rowObject = (GameObject)Instantiate(onlineCacheRowPrefab);
			SimulacrumOnlineCacheRow row = rowObject.GetComponent<SimulacrumOnlineCacheRow>();
			row.data = record.Value;
			row.onlinePanel = this;
			// Rows are numbered from 0 in the order the records are stored.
			row.rowNumber = rowNumber++;
			row.transform.SetParent(tableContent);
			row.transform.localScale = Vector3.one;
			row.transform.localPosition = Vector3.zero;
			rows.Add(row);
		}
	}

	void ClearSelection()
	{
		if (selectedRow != null)
			selectedRow.selected = false;
		selectedRow = null;
		selectedMissionGuid = null;
		launchButton.SetActive(false);
		loadSavedMissionButton.SetActive(false);
		scoreTable.gameObject.SetActive(false);
		missionMakerManager.previewImage.gameObject.SetActive(false);
		ratingWidget.gameObject.SetActive(false);
	}

	public void SetRow(SimulacrumOnlineCacheRow row)
	{
		ClearSelection();
		row.selected = true;
		selectedRow = row;
		// Hashing the decoded code bytes gives the key that completion stats, saved games, the
		// rating widget and the score table all share.
		byte[] encodingData = System.Convert.FromBase64String(row.data.code);
		selectedMissionGuid = ProceduralMap.CalculateMissionGUID(encodingData);

		//check to see if player has played this mission before
		MissionCompletionStats.MissionCompletionData missionData = MissionCompletionStats.GetData(selectedMissionGuid);

		launchButton.SetActive(true);
		loadSavedMissionButton.SetActive(SaveGameManager.HasSavedMission(selectedMissionGuid, GameSpace.CATEGORY.SIMULACRUM, -1));

		missionMakerManager.SetData(selectedRow.data.code);
		missionMakerManager.previewImage.gameObject.SetActive(true);
		missionMakerManager.SetMapName(row.data.name);

		// Rating is offered only when completion data exists for this GUID.
		if (missionData != null)
		{
			ratingWidget.missionGUID = selectedMissionGuid;
			ratingWidget.gameObject.SetActive(true);

		}
		else
		{
			ratingWidget.gameObject.SetActive(false);
		}
		scoreTable.gameObject.SetActive(true);
		scoreTable.guidOverride = selectedMissionGuid;
		scoreTable.RefreshScores();
	}

	public void LoadSaveMissionClicked()
	{
		// Uses the GUID stored by SetRow; after ClearSelection it is null.
		loadGamePanel.Init(selectedMissionGuid, GameSpace.CATEGORY.SIMULACRUM, -1);
		loadGamePanel.gameObject.SetActive(true);
	}
}
