/*
 * Edits the currently selected unit: it loads a CommonUnit's MAIN image settings and the unit's
 * attached scripts into UI fields, and writes edited text back. Refresh fills the fields and
 * rebuilds the script rows, setting selectedScript rebuilds the variable rows for that script, and
 * Apply or ApplyVarsClicked push field text into the unit and the script's set input variables.
 * Each action reads GameSpace.instance.gameControls.selectedUnit afresh instead of keeping a
 * reference.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CommonUnitEditor : MonoBehaviour 
{
	public UnitCommonSettingsPanel unitCommonSettingsPanel;
    public GameObject scriptListOnUnitItemPrefab;
    public GameObject varListItemPrefab;

	public Dropdown scriptsDropdown;
    public GameObject scriptsListPanel;
    public GameObject varListPanel;

    public Dropdown imageDropdown;
    public InputField imageColorRed;
    public InputField imageColorGreen;
    public InputField imageColorBlue;
    public InputField imageColorAlpha;
    public InputField imageScaleX;
    public InputField imageScaleY;
    public InputField imageOffsetX;
    public InputField imageOffsetY;
    public InputField imageOffsetZ;
    public Dropdown imageLayerName;
    public InputField imageLayerPos;
    public InputField imageRotation;

    public Text unitUID;
    
    /// <summary>
    /// -1 means no script is selected, which leaves the variable list empty.
    /// </summary>
    private int _selectedScript = -1;
    public int selectedScript
    {
        get
        {
            return _selectedScript;
        }
        // Setting the index rebuilds the variable rows first, then clears every row's highlight
        // and marks the first row whose index matches, so at most one row is marked and -1 marks
        // none.
        set
        {
            _selectedScript = value;
            RefreshVarsList();
            
            foreach (Transform t in scriptsListPanel.transform)
            {
                t.GetComponent<ScriptListOnUnitItem>().selected = false;
            }
            foreach (Transform t in scriptsListPanel.transform)
            {
                ScriptListOnUnitItem item = t.GetComponent<ScriptListOnUnitItem>();
                if (item.index == _selectedScript)
                {
                    item.selected = true;
                    break;
                }
            }
        }
    }

    public void OnEnable()
    {
        Refresh();   // shown when a common unit is selected: its values
    }

    public void Apply()
    {
        UnitManager um = GameSpace.instance.gameControls.selectedUnit;
        if (um == null)
        {
            return;
        }

        if (um is CommonUnit)
        {
            CommonUnit cu = um as CommonUnit;

            // The image data is fetched once here; offset and rotation below are written to its go
            // only when both exist.
            CommonUnit.ImageData image = cu.GetImageData("MAIN");

            cu.SetImage(DropdownHelper.GetCurrentString(imageDropdown), "MAIN");

            // Color fields are read as 0 to 255 and divided by 255; a field that fails to parse
            // yields 0, so "128" gives about 0.502 but "abc" gives 0.
            int r, g, b;
            int a = 0;
            int.TryParse(imageColorRed.text, out r);
            int.TryParse(imageColorGreen.text, out g);
            int.TryParse(imageColorBlue.text, out b);
            int.TryParse(imageColorAlpha.text, out a);

            cu.SetColor("MAIN", new Color(r/255f, g/255f, b/255f, a/255f));
            float sx, sy;
            sx = 0f; sy = 0f;
            // As with color, a scale field that fails to parse becomes 0.
            float.TryParse(imageScaleX.text  , out sx);
            float.TryParse(imageScaleY.text  , out sy);
            cu.SetScale("MAIN", sx, sy);

            float ox, oy, oz;
            ox = 0; oy = 0; oz = 0;
            float.TryParse(imageOffsetX.text, out ox);
            float.TryParse(imageOffsetY.text, out oy);
            float.TryParse(imageOffsetZ.text, out oz);
            if (image != null && image.go != null)
            {
                image.go.transform.localPosition = new Vector3(ox, oy, oz);
            }

            cu.SetSortingLayerName("MAIN", DropdownHelper.GetCurrentString(imageLayerName));
            int se   = 0;
            int.TryParse(imageLayerPos.text  , out se);
            cu.SetSortingOrder("MAIN", se);

            float angle = 0f;
            float.TryParse(imageRotation.text, out angle);
            if (image != null && image.go != null)
            {
                // Rotation is set as a Z angle with X and Y zeroed, matching Refresh, which shows
                // eulerAngles.z.
                image.go.transform.eulerAngles = new Vector3(0f, 0f, angle);
            }
        }

		// Common settings and the selected script's variables are applied after the image
		// settings, also for units that are not a CommonUnit.
		unitCommonSettingsPanel.Apply();

        ApplyVarsClicked();
    }

    public void Refresh()
    {
        // The dropdown lists every script name the script manager reports; AddButtonClicked adds
        // the one currently picked.
        List<string> scriptNames = GameSpace.instance.scriptManager.GetScriptNames();
        List<Dropdown.OptionData> scriptsDropdownDataList = new List<Dropdown.OptionData>();
        foreach (string s in scriptNames)
        {
            scriptsDropdownDataList.Add(new Dropdown.OptionData(s));
        }
        scriptsDropdown.options = scriptsDropdownDataList;
    
        // Refresh the scripts on unit
        foreach (Transform t in scriptsListPanel.transform)
        {
            // Destroy is deferred to the end of the frame, so the old rows still exist while new
            // ones are added below.
            Destroy(t.gameObject);
        }

        UnitManager myUnit = GameSpace.instance.gameControls.selectedUnit;
        if (myUnit != null)
        {
            unitUID.text = myUnit.UID.ToString();
            if (myUnit is CommonUnit)
            {
                CommonUnit cu = myUnit as CommonUnit;
                CommonUnit.ImageData image = cu.GetImageData("MAIN");
                if (image != null)
                {
                    DropdownHelper.SetDropdown(imageDropdown, image.image);
                }
                else
                {
                    DropdownHelper.SetDropdown(imageDropdown, "NONE");
                }

                Color color = cu.GetColor("MAIN");
                // Components are scaled to 0 to 255 and truncated, so 0.5 shows as 127 (0.5 × 255
                // = 127.5) and applying it again stores 127/255, about 0.498.
                imageColorRed.text   = ((int)(color.r*255)).ToString();
                imageColorGreen.text = ((int)(color.g*255)).ToString();
                imageColorBlue.text  = ((int)(color.b*255)).ToString();
                imageColorAlpha.text = ((int)(color.a*255)).ToString();

                float sx, sy;
                cu.GetScale("MAIN", out sx, out sy);
                imageScaleX.text = sx.ToString();
                imageScaleY.text = sy.ToString();

                // Without an image object the offset and rotation fields show 0 instead of keeping
                // values from a previous unit.
                if (image != null && image.go != null)
                {
                    imageOffsetX.text = image.go.transform.localPosition.x.ToString();
                    imageOffsetY.text = image.go.transform.localPosition.y.ToString();
                    imageOffsetZ.text = image.go.transform.localPosition.z.ToString();
                }
                else
                {
                    imageOffsetX.text = "0";
                    imageOffsetY.text = "0";
                    imageOffsetZ.text = "0";
                }

                DropdownHelper.SetDropdown(imageLayerName, cu.GetSortingLayerName("MAIN"));
                imageLayerPos.text  = cu.GetSortingOrder("MAIN").ToString();

                if (image != null && image.go != null)
                {
                    imageRotation.text  = image.go.transform.eulerAngles.z.ToString();
                }
                else
                {
                    imageRotation.text = "0";
                }
            }
            else
            {
                DropdownHelper.SetDropdown(imageDropdown, "NONE");
            }

            List<CrplCore> scs = myUnit.GetCrplCores();
            if (scs != null)
            {
                int c = 0;
                foreach (CrplCore sc in scs)
                {
                    GameObject li = Instantiate(scriptListOnUnitItemPrefab);
                    ScriptListOnUnitItem litem = li.GetComponent<ScriptListOnUnitItem>();
                    litem.text.text = sc.scriptName;
                    // The index is the core's position in GetCrplCores; the selectedScript setter
                    // matches rows by it and RefreshVarsList fetches the core with it.
                    litem.index = c;
                    litem.commonUnitEditor = this;
                    li.transform.SetParent(scriptsListPanel.transform);
                    li.transform.localPosition = Vector3.zero;
                    li.transform.localScale = Vector3.one;
                    li.transform.localRotation = Quaternion.identity;
                    ++c;
                }
            }
        }

        // Clearing the selection also empties the variable list, since the setter calls
        // RefreshVarsList.
        selectedScript = -1;
    }

    private void RefreshVarsList()
    {
        foreach (Transform t in varListPanel.transform)
        {
            Destroy(t.gameObject);
        }

        // The rows are destroyed before this check, so with no selection the list ends empty.
        if (selectedScript < 0)
        {
            return;
        }

        UnitManager myUnit = GameSpace.instance.gameControls.selectedUnit;
        if (myUnit == null)
        {
            return;
        }

        CrplCore script = myUnit.GetCrplCore(selectedScript);
        if (script == null)
        {
            return;
        }

        foreach (KeyValuePair<string, CrplCore.Data> kvp in script.inputVars)
        {
            GameObject li = Instantiate(varListItemPrefab);
            VarListEntry vle = li.GetComponent<VarListEntry>();
            li.transform.SetParent(varListPanel.transform);
            li.transform.localPosition = Vector3.zero;
            li.transform.localScale = Vector3.one;
            li.transform.localRotation = Quaternion.identity;

            // A variable with no set value yet is seeded from its default in inputVars, so each
            // row shows the value the script will use and setInputVars gains an entry for every
            // listed variable.
            if (!script.setInputVars.ContainsKey(kvp.Key))
            {
                script.setInputVars[kvp.Key] = kvp.Value;
            }
            CrplCore.Data setInputVariable = script.setInputVars[kvp.Key];

            vle.varName.text = kvp.Key;
            // The tag is the first letter of the TYPE name, so INT gives "[I]" and FLOAT gives
            // "[F]".
            vle.varType.text = "[" + kvp.Value.GetType().ToString().Substring(0, 1) + "]";
            vle.varValue.text = setInputVariable.GetString();
            // The input field's content type limits typing to what ApplyVarsClicked can parse for
            // that type.
            if (kvp.Value.GetType() == CrplCore.Data.TYPE.INT)
            {
                vle.varValue.contentType = InputField.ContentType.IntegerNumber;
            }
            else if (kvp.Value.GetType() == CrplCore.Data.TYPE.FLOAT)
            {
                vle.varValue.contentType = InputField.ContentType.DecimalNumber;
            }
            else
            {
                vle.varValue.contentType = InputField.ContentType.Standard;
            }
        }
    }

    public void SelectedScript(int i)
    {
        selectedScript = i;
    }

    // scripts

    public void AddButtonClicked()
    {
        UnitManager myUnit = GameSpace.instance.gameControls.selectedUnit;
        if (myUnit != null)
        {
            if (scriptsDropdown.options.Count > 0)
            {
                // Adds the script named by the dropdown's current option; with no options nothing
                // is added but the panel still refreshes.
                myUnit.AddCrplCore(scriptsDropdown.options[scriptsDropdown.value].text);
            }
            Refresh();
            selectedScript = -1;
        }
    }

    public void Delete(int i)
    {
        UnitManager myUnit = GameSpace.instance.gameControls.selectedUnit;
        if (myUnit != null)
        {
            // Removing or reordering shifts core indexes, so the selection is cleared rather than
            // left pointing at a different core.
            myUnit.RemoveCrplCore(i);
        }
        Refresh();
        selectedScript = -1;
    }

    public void MoveUp(int i)
    {
        UnitManager myUnit = GameSpace.instance.gameControls.selectedUnit;
        if (myUnit != null)
        {
            myUnit.MoveCrplCoreUp(i);
        }
        Refresh();
        selectedScript = -1;
    }

    public void MoveDown(int i)
    {
        UnitManager myUnit = GameSpace.instance.gameControls.selectedUnit;
        if (myUnit != null)
        {
            myUnit.MoveCrplCoreDown(i);
        }
        Refresh();
        selectedScript = -1;
    }

    /// <summary>
    /// Each variable row is matched back to its input variable by name; parsed INT and FLOAT values
    /// and any STRING text replace the set value, while text that fails to parse keeps the previous
    /// one. The script is then recompiled and the rows rebuilt, so a rejected entry shows the
    /// stored value again.
    /// </summary>
    public void ApplyVarsClicked()
    {
        UnitManager myUnit = GameSpace.instance.gameControls.selectedUnit;
        if (myUnit == null)
        {
            return;
        }

        CrplCore script = myUnit.GetCrplCore(selectedScript);
        if (script == null)
        {
            return;
        }

        foreach (Transform t in varListPanel.transform)
        {
            VarListEntry vle = t.GetComponent<VarListEntry>();
            string name = vle.varName.text;
            string value = vle.varValue.text;

            CrplCore.Data currInputVarData = script.inputVars[name];
            if (currInputVarData.GetType() == CrplCore.Data.TYPE.INT)
            {
                int intVal;
                bool success = int.TryParse(value, out intVal);
                if (success)
                {
                    script.setInputVars[name] = new CrplCore.Data(intVal);
                }
            }
            else if (currInputVarData.GetType() == CrplCore.Data.TYPE.FLOAT)
            {
                float floatVal;
                bool success = float.TryParse(value, out floatVal);
                if (success)
                {
                    script.setInputVars[name] = new CrplCore.Data(floatVal);
                }
            }
            else if (currInputVarData.GetType() == CrplCore.Data.TYPE.STRING)
            {
                script.setInputVars[name] = new CrplCore.Data(value);
            }
            else
            {
                Debug.Log("Attempting to set var of Data type: " + currInputVarData.GetType().ToString() + " from editor.  Not Supported.");
            }
        }
        script.Compile();

        RefreshVarsList();
    }

    public void ResetVarsClicked()
    {
        UnitManager myUnit = GameSpace.instance.gameControls.selectedUnit;
        if (myUnit == null)
        {
            return;
        }

        CrplCore script = myUnit.GetCrplCore(selectedScript);
        if (script == null)
        {
            return;
        }

        // RefreshVarsList then reseeds each missing set value from its default in inputVars, so
        // the rows show defaults.
        script.ClearInputVars();
        RefreshVarsList();
    }
}
