/*
 * Lists saved simulacrum mission history entries as rows and drives the side controls for the one
 * selected row. Refresh rebuilds up to 100 rows from SimulacrumHistory, and each row calls SetRow
 * back. SetRow clears the old selection, loads the mission into MissionMakerManager for the
 * preview, points the score table at the mission's GUID and shows only the actions that apply to
 * that entry. After the upload dialog opens, Update waits for it to close and then rebuilds the
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HistoryPanel : MonoBehaviour
{
    public MissionMakerManager missionMakerManager;

    public GameObject historyRowPrefab;
    public Transform historyTableContent;

    public GameObject launchButton;
    public GameObject loadSavedMissionButton;
    public GameObject changeNameGO;
    public GameObject uploadGO;

    public InputField changeNameInput;
    public InputField userNameInput;

    public ScoreTable scoreTable;

    public UploadMapManager uploadMapManager;

    public LoadGamePanel loadGamePanel;

    /// <summary>
    /// Rebuilt on every Refresh, in the order GetOrderedData returns.
    /// </summary>
    List<SimulacrumHistoryRow> rows;

    SimulacrumHistoryRow selectedRow;
    private string selectedMissionGuid;

    bool refreshRowsOnlineStatePending = false;
    static bool refreshOnlineCache = false;

    /// <summary>
    /// Set when the upload dialog opens; Update checks it each frame until the dialog's object is
    /// inactive.
    /// </summary>
    bool refreshAfterUploadManager = false;

    void OnEnable()
    {
        Refresh();

        missionMakerManager.previewImage.gameObject.SetActive(false);
        if (GameSettings.userName != null && GameSettings.userName != string.Empty)
        {
            userNameInput.text = GameSettings.userName;
        }
    }

    void Update()
    {
        if (refreshAfterUploadManager && uploadMapManager.gameObject.activeSelf == false)
        {
            refreshAfterUploadManager = false;
            Refresh();
        }
    }

    /// <summary>
    /// Clears the selection first, so no stale row or action stays shown. Destroy takes effect at
    /// the end of the frame, so old rows are still children while the new ones are added.
    /// </summary>
    public void Refresh()
    {
        ClearSelection();

        List<SimulacrumHistory.SimulacrumHistoryData> orderedData = SimulacrumHistory.GetOrderedData(0);

        foreach (Transform t in historyTableContent)
        {
            Destroy(t.gameObject);
        }

        rows = new List<SimulacrumHistoryRow>();

        int rowNum = 0;

        foreach (SimulacrumHistory.SimulacrumHistoryData data in orderedData)
        {
            SimulacrumHistoryRow row = GameObject.Instantiate(historyRowPrefab).GetComponent<SimulacrumHistoryRow>();
            row.data = data;
            row.historyPanel = this;
            // Incremented before the cap check below, so the loop stops right after adding the
            // 100th row.
            row.rowNumber = rowNum++;

            row.transform.SetParent(historyTableContent);
            row.transform.localScale = Vector3.one;
            row.transform.localPosition = Vector3.zero;

            // Rows marked Uploaded get no rename or upload controls in SetRow.
            row.notes = data.uploaded ? "Uploaded" : string.Empty;
            rows.Add(row);

            // limit to 100 rows
            if (rowNum >= 100)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Hides every action and the preview, so SetRow shows only what the new row allows.
    /// </summary>
    void ClearSelection() {
        if (selectedRow != null)
        {
            selectedRow.selected = false;
        }

        selectedRow = null;
        selectedMissionGuid = null;

        launchButton.SetActive(false);
        loadSavedMissionButton.SetActive(false);
        changeNameGO.SetActive(false);
        uploadGO.SetActive(false);
        scoreTable.gameObject.SetActive(false);
        missionMakerManager.previewImage.gameObject.SetActive(false);
    }

    public void SetRow(SimulacrumHistoryRow row)
    {
        ClearSelection();
        row.selected = true;
        selectedRow = row;

        // Convert.FromBase64String throws FormatException if the stored code is not valid Base64.
        selectedMissionGuid = ProceduralMap.CalculateMissionGUID(Convert.FromBase64String(row.data.missionCode));

        launchButton.SetActive(true);
        // The load button appears only when a save exists for this mission's GUID.
        loadSavedMissionButton.SetActive(SaveGameManager.HasSavedMission(selectedMissionGuid, GameSpace.CATEGORY.SIMULACRUM, -1));

        if (row.notes == string.Empty)
        {
            changeNameInput.text = row.data.name;
            changeNameGO.SetActive(true);

            // Upload needs a nonzero time and an entry that is not yet uploaded.
            uploadGO.SetActive(selectedRow.time != 0 && !selectedRow.data.uploaded);
        }

        // SetMapName must come after SetData, because a refresh inside the manager resets the map
        // name.
        missionMakerManager.SetData(selectedRow.data.missionCode);
        missionMakerManager.previewImage.gameObject.SetActive(true);
        missionMakerManager.SetMapName(selectedRow.data.name);

        scoreTable.gameObject.SetActive(true);
        // The GUID override is set before RefreshScores so the scores load for this mission.
        scoreTable.guidOverride = selectedMissionGuid;
        scoreTable.RefreshScores();
    }

    public void LoadSaveMissionClicked()
    {
        loadGamePanel.Init(selectedMissionGuid, GameSpace.CATEGORY.SIMULACRUM, -1);
        loadGamePanel.gameObject.SetActive(true);
    }

    public void OnChangeNameClicked()
    {
        // Stored under the mission code, so the new name survives the next Refresh.
        SimulacrumHistory.SetName(selectedRow.data.missionCode, changeNameInput.text);
        selectedRow.name = changeNameInput.text;
    }

    public void OnUploadButtonClicked()
    {
        uploadMapManager.Show(Convert.FromBase64String(selectedRow.data.missionCode));
        refreshAfterUploadManager = true;
    }
}
