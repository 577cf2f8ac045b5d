/*
 * Edits procedural mission settings through UI widgets and keeps a ProceduralMap, its encoded
 * settings and a preview image in step. Refresh copies the widgets into map.settings, regenerates
 * the map and preview, and saves the encoding to GameSettings. SetUIFromSettings works the other
 * way round and then calls Refresh. The shared suppressRefresh flag makes Refresh and
 * RefreshInventory return early while many widgets are set at once. Randomize, reset and seed
 * actions push encoded snapshots onto a stack, and PreviousClicked pops them back into the
 * settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MissionMakerManager : MonoBehaviour
{
    public Button previousButton;

    public Texture2D landTextureStrip;

    public Texture2D previewEnergySourceIcon;
    public Texture2D previewEnemyEnergyMineIcon;
    public Texture2D previewAmpGemIcon;
    public Texture2D previewEnergyPodIcon;
    public Texture2D previewEmitterIcon;
    public Texture2D previewPlayerEmitterIcon;
    public Texture2D previewStunnerSpawnerIcon;
    public Texture2D previewDoppelSpawnerIcon;
    public Texture2D previewShipSpawnerIcon;
    public Texture2D previewAmpGemFactoryIcon;

    public SeedPanelManager landSeedPanelManager;
    public SeedPanelManager playerSeedPanelManager;
    public SeedPanelManager enemySeedPanelManager;

    public Dropdown difficulty;

    public Dropdown mapSizeDropdown;

    public SliderInput mapCutoff;
    public SliderInput mapPanX;
    public SliderInput mapPanY;
    public SliderInput mapScaleX;
    public SliderInput mapScaleY;
    public SliderInput mapAmplitude;

    public Dropdown playerLoc;
    public SliderInput energySources;
    public SliderInput energySourceRate;
    public SliderInput energyPods;
    public SliderInput ampGems;
    public SliderInput playerEmitters;
    public SliderInput playerEmitterRate;
    public SliderInput ampGemFactory;
    public SliderInput plasma;
    public SliderInput playerLandStruc;
    public Dropdown emergent;

    public Dropdown enemyLoc;
    public SliderInput enemyEnergySources;
    public SliderInput enemyEnergySourceRate;
    public Toggle enemyMinesBuilt;
    public SliderInput emitters;
    public Dropdown emitterDifficulty;
    public SliderInput stunnerSpawners;
    public SliderInput enemyLandStruc;
    public Toggle enemyStruc;
    public Dropdown enemyEmergent;
    public SliderInput doppelSpawners;
    public Dropdown doppelType;
    public Dropdown doppelDifficulty;
    public SliderInput shipSpawners;
    public Dropdown shipType;
    public Dropdown shipDifficulty;

    /// <summary>
    /// These dropdown values are UI indexes, not ship values; RefreshInventory converts them
    /// through s2i and SetInventoryUIFromSettings through i2s. Layout 4 in StandardLayoutClicked
    /// writes up to index 23, so this array needs at least 24 entries.
    /// </summary>
    public Dropdown[] inventoryShip;

    public RawImage previewImage;

    /// <summary>
    /// Created lazily by Awake, SetData or RefreshInventory, whichever runs first; Refresh returns
    /// without creating it.
    /// </summary>
    ProceduralMap map;
    /// <summary>
    /// While true, Refresh and RefreshInventory return at once. Setting Dropdown.value or
    /// Toggle.isOn raises their change events, so any handler that calls back into these methods
    /// cannot rebuild the map for each widget during a bulk update.
    /// </summary>
    bool suppressRefresh = false;

    /// <summary>
    /// Undo stack of encoded settings. OnSettingsRandChanging pushes, PreviousClicked pops, and the
    /// Previous button is interactable only while the stack holds an entry.
    /// </summary>
    Stack<byte[]> previousSettings = new Stack<byte[]>();

    /// <summary>
    /// Maps a stored ship value to its inventory dropdown index; for example i2s[14] is 3. Only
    /// indexes 0 to 15 are valid.
    /// </summary>
    int[] i2s = new int[]
    {
        0,1,2,4,5,6,7,9,10,11,12,13,14,15,3,8
    };
    /// <summary>
    /// Inverse of i2s, so s2i[i2s[v]] equals v for every v from 0 to 15; for example i2s[15] is 8
    /// and s2i[8] is 15.
    /// </summary>
    int[] s2i = new int[]
    {
        0,1,2,14,3,4,5,6,15,7,8,9,10,11,12,13
    };

    void Awake()
    {
        // SetData or RefreshInventory may already have created the map before Awake runs.
        if (map == null)
        {
            map = new ProceduralMap(this);
        }
    }

    void OnEnable()
    {
        GameSettings.Read();

        // The stack belongs to this instance, so snapshots from an earlier activation still enable
        // Previous.
        previousButton.interactable = previousSettings.Count > 0;
    }

    /// <summary>
    /// An identical encoding returns early, so nothing is refreshed or saved. An unreadable one
    /// falls back to StandardLayoutClicked(2), which resets and saves only the ship inventory and
    /// rebuilds neither the other widgets nor the preview.
    /// </summary>
    public void SetData(string data)
    {
        if (map == null)
        {
            map = new ProceduralMap(this);
        }

        if (data == map.settings.GetEncoding())
        {
            return;
        }

        if (map.settings.ReadEncoding(data))
        {
            SetUIFromSettings();
        }
        else
        {
            StandardLayoutClicked(2);
        }
    }

    /// <summary>
    /// Refresh overwrites this with a fixed name, so any custom name must be set after a call that
    /// refreshes.
    /// </summary>
    public void SetMapName(string name)
    {
        this.map.mapName = name;
    }
    public string GetMapName()
    {
        return this.map.mapName;
    }

    /// <summary>
    /// Rebuilds map.settings.shipInventory with one byte per dropdown, each converted through s2i,
    /// then saves the whole encoding. For example, a dropdown at index 3 stores ship value 14. The
    /// map and preview are not regenerated.
    /// </summary>
    public void RefreshInventory()
    {
        if (suppressRefresh)
        {
            return;
        }

        if (map == null)
        {
            map = new ProceduralMap(this);
        }

        map.settings.shipInventory = new byte[inventoryShip.Length];

        for (int i = 0; i < inventoryShip.Length; ++i)
        {
            map.settings.shipInventory[i] = (byte)GetShipValFromInventoryDropdownVal((byte)inventoryShip[i].value);
        }

        GameSettings.missionMakerData = map.settings.GetEncoding();
        GameSettings.Write();
    }

    /// <summary>
    /// Reads every widget into map.settings before map.Refresh and the preview run, so generation
    /// never sees half-updated settings.
    /// </summary>
    public void Refresh()
    {
        if (suppressRefresh)
        {
            return;
        }

        if (map == null)
        {
            return;
        }

        map.settings.mapLandSeed = landSeedPanelManager.GetSeed();
        map.settings.mapPlayerSeed = playerSeedPanelManager.GetSeed();
        map.settings.mapEnemySeed = enemySeedPanelManager.GetSeed();

        // Width and height come from the size dropdown, not from the stored settings.
        GetMapSize(out map.settings.mapWidth, out map.settings.mapHeight);
        map.settings.mapCutoff = mapCutoff.GetByteValue();
        map.settings.mapPanX = mapPanX.GetByteValue();
        map.settings.mapPanY = mapPanY.GetByteValue();
        map.settings.mapMultiplierX = mapScaleX.GetShortValue();
        map.settings.mapMultiplierY = mapScaleY.GetShortValue();
        map.settings.mapAmplitude = mapAmplitude.GetByteValue();

        map.settings.playerLocation = (byte)playerLoc.value;
        // Dropdown index 8 is stored as 99, and SetUIFromSettings maps 99 back to 8. Every other
        // index is stored unchanged.
        if (map.settings.playerLocation == 8)
        {
            map.settings.playerLocation = 99;
        }
        map.settings.energySources = energySources.GetByteValue();
        map.settings.energySourceRate = energySourceRate.GetByteValue();
        map.settings.energyPods = energyPods.GetByteValue();
        map.settings.ampGems = ampGems.GetByteValue();
        map.settings.playerEmitters = playerEmitters.GetByteValue();
        map.settings.playerEmitterRate = playerEmitterRate.GetByteValue();
        map.settings.ampGemFactory = ampGemFactory.GetByteValue();
        map.settings.plasma = plasma.GetByteValue();
        map.settings.playerLandStruc = playerLandStruc.GetByteValue();
        map.settings.emergent = (byte)emergent.value;

        map.settings.enemyLocation = (byte)enemyLoc.value;
        // Same mapping for the enemy side, with index 9 stored as 99.
        if (map.settings.enemyLocation == 9)
        {
            map.settings.enemyLocation = 99;
        }
        map.settings.enemyEnergySources = enemyEnergySources.GetByteValue();
        map.settings.enemyEnergySourceRate = enemyEnergySourceRate.GetByteValue();
        map.settings.enemyMinesBuilt = enemyMinesBuilt.isOn ? (byte)1 : (byte)0;
        map.settings.emitters = emitters.GetByteValue();
        map.settings.emitterDifficulty = (byte)emitterDifficulty.value;
        map.settings.stunnerSpawners = stunnerSpawners.GetByteValue();
        map.settings.enemyLandStruc = enemyLandStruc.GetByteValue();
        map.settings.enemyEmergent = (byte)enemyEmergent.value;
        map.settings.enemyStruc = enemyStruc.isOn ? (byte)1 : (byte)0;
        map.settings.doppelSpawners = doppelSpawners.GetByteValue();
        map.settings.doppelType = (byte)doppelType.value;
        map.settings.doppelDifficulty = (byte)doppelDifficulty.value;
        map.settings.shipSpawners = shipSpawners.GetByteValue();
        map.settings.shipType = (byte)shipType.value;
        map.settings.shipDifficulty = (byte)shipDifficulty.value;

        // Converts and saves the inventory before map.Refresh, so the map is generated with the
        // current ships.
        RefreshInventory();

        map.Refresh();

        var mp = map.GeneratePreviewTexture(FilterMode.Bilinear);

        previewImage.texture = mp;
        // Each refresh sets the preview back to 300 by 169, which undoes any enlargement from
        // OverPreviewImage.
        previewImage.rectTransform.sizeDelta = new Vector2(300f, 169f);

        GameSettings.missionMakerData = map.settings.GetEncoding();
        GameSettings.Write();

        // HistoryPanel.SetRow calls SetMapName after SetData because of this reset.
        SetMapName("Simulacrum Mission");
    }

    public int GetInventoryDropdownValFromShipVal(byte shipVal)
    {
        // Throws IndexOutOfRangeException for values above 15.
        return i2s[shipVal];
    }

    public int GetShipValFromInventoryDropdownVal(byte val)
    {
        return s2i[val];
    }

    void SetInventoryUIFromSettings()
    {
        // Loops over the stored inventory length, so there must be at least that many dropdowns;
        // dropdowns past that length keep their current values.
        for (int i = 0; i < map.settings.shipInventory.Length; ++i)
        {
            inventoryShip[i].value = GetInventoryDropdownValFromShipVal(map.settings.shipInventory[i]);
        }
    }

    /// <summary>
    /// Sets every widget from map.settings while the flag is raised, then clears it and calls
    /// Refresh to read the widgets back, regenerate and save. A value a widget cannot hold, such as
    /// an unlisted map width, is replaced in settings by what the widget shows.
    /// </summary>
    void SetUIFromSettings()
    {
        suppressRefresh = true;

        landSeedPanelManager.SetSeed(map.settings.mapLandSeed);
        playerSeedPanelManager.SetSeed(map.settings.mapPlayerSeed);
        enemySeedPanelManager.SetSeed(map.settings.mapEnemySeed);

        SetMapSize(map.settings.mapWidth, map.settings.mapHeight);
        mapCutoff.SetValue(map.settings.mapCutoff);
        mapPanX.SetValue(map.settings.mapPanX);
        mapPanY.SetValue(map.settings.mapPanY);
        mapScaleX.SetValue(map.settings.mapMultiplierX);
        mapScaleY.SetValue(map.settings.mapMultiplierY);
        mapAmplitude.SetValue(map.settings.mapAmplitude);

        // Shows the stored 99 as dropdown index 8, the reverse of Refresh.
        playerLoc.value = map.settings.playerLocation == 99 ? 8 : map.settings.playerLocation;
        energySources.SetValue(map.settings.energySources);
        energySourceRate.SetValue(map.settings.energySourceRate);
        energyPods.SetValue(map.settings.energyPods);
        ampGems.SetValue(map.settings.ampGems);
        playerEmitters.SetValue(map.settings.playerEmitters);
        playerEmitterRate.SetValue(map.settings.playerEmitterRate);
        ampGemFactory.SetValue(map.settings.ampGemFactory);
        plasma.SetValue(map.settings.plasma);
        playerLandStruc.SetValue(map.settings.playerLandStruc);
        emergent.value = map.settings.emergent;

        enemyLoc.value = map.settings.enemyLocation == 99 ? 9 : map.settings.enemyLocation;
        enemyEnergySources.SetValue(map.settings.enemyEnergySources);
        enemyEnergySourceRate.SetValue(map.settings.enemyEnergySourceRate);
        enemyMinesBuilt.isOn = map.settings.enemyMinesBuilt == 0 ? false : true;
        emitters.SetValue(map.settings.emitters);
        emitterDifficulty.value = map.settings.emitterDifficulty;
        stunnerSpawners.SetValue(map.settings.stunnerSpawners);
        enemyLandStruc.SetValue(map.settings.enemyLandStruc);
        enemyEmergent.value = map.settings.enemyEmergent;
        enemyStruc.isOn = map.settings.enemyStruc == 0 ? false : true;
        doppelSpawners.SetValue(map.settings.doppelSpawners);
        doppelType.value = map.settings.doppelType;
        doppelDifficulty.value = map.settings.doppelDifficulty;
        shipSpawners.SetValue(map.settings.shipSpawners);
        shipType.value = map.settings.shipType;
        shipDifficulty.value = map.settings.shipDifficulty;

        SetInventoryUIFromSettings();

        // Cleared here whatever the caller set, so callers that raise the flag themselves find it
        // false once this returns.
        suppressRefresh = false;

        Refresh();
    }

    /// <summary>
    /// Regenerates from the current settings, records the encoding and name in the history that
    /// HistoryPanel lists, then starts loading with that map.
    /// </summary>
    public void LaunchClicked()
    {
        map.Refresh();

        SimulacrumHistory.SetData(map.settings.GetEncoding(), map.mapName);

        LoadingScreen.LoadGame(this.map, false, GameSpace.CATEGORY.SIMULACRUM, -1);
    }

    /// <summary>
    /// Indexes 0 to 4 give sizes close to 16:9; for example index 3 gives 384 by 216. Any other
    /// index falls back to 256 by 144, the same as index 2.
    /// </summary>
    void GetMapSize(out short w, out short h)
    {
        switch (mapSizeDropdown.value)
        {
            case 0:
                w = 128;
                h = 72;
                break;
            case 1:
                w = 192;
                h = 108;
                break;
            case 2:
                w = 256;
                h = 144;
                break;
            case 3:
                w = 384;
                h = 216;
                break;
            case 4:
                w = 500;
                h = 281;
                break;
            default:
                w = 256;
                h = 144;
                break;
        }
    }

    /// <summary>
    /// Matches on width only and ignores the height. An unlisted width selects index 2, so the next
    /// Refresh stores 256 by 144.
    /// </summary>
    void SetMapSize(short w, short h)
    {
        switch (w)
        {
            case 128:
                mapSizeDropdown.value = 0;
                break;
            case 192:
                mapSizeDropdown.value = 1;
                break;
            case 256:
                mapSizeDropdown.value = 2;
                break;
            case 384:
                mapSizeDropdown.value = 3;
                break;
            case 500:
                mapSizeDropdown.value = 4;
                break;
            default:
                mapSizeDropdown.value = 2;
                break;
        }
    }

    /// <summary>
    /// First sets every dropdown to index 0. Layouts 0 to 4 then fill 6, 8, 10, 12 or 24 slots, and
    /// any other value leaves all slots at 0. The values are dropdown indexes, so RefreshInventory
    /// converts them; for example index 3 becomes ship value 14.
    /// </summary>
    public void StandardLayoutClicked(int val)
    {
        suppressRefresh = true;
        for (int i = 0; i < inventoryShip.Length; ++i)
        {
            inventoryShip[i].value = 0;
        }

        switch (val)
        {
            case 0:
            {
                inventoryShip[0].value = 1;
                inventoryShip[1].value = 2;
                inventoryShip[2].value = 2;
                inventoryShip[3].value = 3;
                inventoryShip[4].value = 3;
                inventoryShip[5].value = 4;
            }
            break;
            case 1:
            {
                inventoryShip[0].value = 1;
                inventoryShip[1].value = 1;
                inventoryShip[2].value = 2;
                inventoryShip[3].value = 2;
                inventoryShip[4].value = 3;
                inventoryShip[5].value = 3;
                inventoryShip[6].value = 7;
                inventoryShip[7].value = 5;
            }
            break;
            case 2:
            {
                inventoryShip[0].value = 1;
                inventoryShip[1].value = 1;
                inventoryShip[2].value = 2;
                inventoryShip[3].value = 2;
                inventoryShip[4].value = 3;
                inventoryShip[5].value = 3;
                inventoryShip[6].value = 7;
                inventoryShip[7].value = 8;
                inventoryShip[8].value = 9;
                inventoryShip[9].value = 5;
            }
            break;
            case 3:
            {
                inventoryShip[0].value = 1;
                inventoryShip[1].value = 1;
                inventoryShip[2].value = 2;
                inventoryShip[3].value = 2;
                inventoryShip[4].value = 3;
                inventoryShip[5].value = 3;
                inventoryShip[6].value = 7;
                inventoryShip[7].value = 8;
                inventoryShip[8].value = 9;
                inventoryShip[9].value = 10;
                inventoryShip[10].value = 5;
                inventoryShip[11].value = 5;
            }
            break;
            case 4:
            {
                inventoryShip[0].value = 1;
                inventoryShip[1].value = 1;
                inventoryShip[2].value = 2;
                inventoryShip[3].value = 2;
                inventoryShip[4].value = 3;
                inventoryShip[5].value = 3;
                inventoryShip[6].value = 5;
                inventoryShip[7].value = 5;
                inventoryShip[8].value = 5;
                inventoryShip[9].value = 5;
                inventoryShip[10].value = 6;
                inventoryShip[11].value = 6;
                inventoryShip[12].value = 7;
                inventoryShip[13].value = 7;
                inventoryShip[14].value = 8;
                inventoryShip[15].value = 8;
                inventoryShip[16].value = 9;
                inventoryShip[17].value = 9;
                inventoryShip[18].value = 11;
                inventoryShip[19].value = 11;
                inventoryShip[20].value = 12;
                inventoryShip[21].value = 12;
                inventoryShip[22].value = 13;
                inventoryShip[23].value = 13;
            }
            break;
            default:
            {
            }
            break;
        }

        // Cleared before the call, because RefreshInventory returns at once while the flag is set.
        suppressRefresh = false;
        RefreshInventory();
    }

    /// <summary>
    /// Restores the newest snapshot and rebuilds the UI and preview from it. The popped snapshot is
    /// not pushed again, so repeated clicks step back until the stack is empty.
    /// </summary>
    public void PreviousClicked()
    {
        if (previousSettings.Count > 0)
        {
            byte[] data = previousSettings.Pop();

            map.settings.ReadEncodingData(data);

            suppressRefresh = true;
            SetUIFromSettings();
            suppressRefresh = false;

            Refresh();
        }
        previousButton.interactable = previousSettings.Count > 0;
    }

    /// <summary>
    /// Must run before any change, so the snapshot holds the state being replaced.
    /// </summary>
    public void OnSettingsRandChanging()
    {
        previousSettings.Push(map.settings.GetEncodingData());
        previousButton.interactable = true;
    }

    public void RandLandSeedClicked()
    {
        suppressRefresh = true;

        // map.settings still holds the old seed here, because only Refresh copies the seed panels
        // into it.
        OnSettingsRandChanging();

        landSeedPanelManager.SetSeed(UnityEngine.Random.Range(0, int.MaxValue));

        suppressRefresh = false;

        Refresh();
    }

    public void RandLandAllClicked()
    {
        suppressRefresh = true;

        OnSettingsRandChanging();

        // The values are written straight into the settings, then copied to the UI, and the seed
        // changes with them.
        map.settings.RandomizeSetting("mapPanX", -1, -1);
        map.settings.RandomizeSetting("mapPanY", -1, -1);
        map.settings.RandomizeSetting("mapMultiplierX", 25, 126);
        map.settings.RandomizeSetting("mapMultiplierY", 25, 126);
        map.settings.RandomizeSetting("mapAmplitude", 0, 75);
        map.settings.RandomizeSetting("mapCutoff", 0, 75);

        // SetUIFromSettings clears suppressRefresh and refreshes on its own, so the seed set below
        // reaches the settings only through the final Refresh.
        SetUIFromSettings();

        landSeedPanelManager.SetSeed(UnityEngine.Random.Range(0, int.MaxValue));

        suppressRefresh = false;

        Refresh();
    }

    public void RandPlayerSeedClicked()
    {
        suppressRefresh = true;

        OnSettingsRandChanging();

        playerSeedPanelManager.SetSeed(UnityEngine.Random.Range(0, int.MaxValue));

        suppressRefresh = false;

        Refresh();
    }

    public void RandPlayerAllClicked()
    {
        suppressRefresh = true;

        OnSettingsRandChanging();

        map.settings.RandomizeSetting("playerLocation", 0, 8);
        map.settings.RandomizeSetting("energySources", 1, 11);
        map.settings.RandomizeSetting("energySourceRate", 1, 5);
        map.settings.RandomizeSetting("energyPods", 0, 11);
        map.settings.RandomizeSetting("ampGems", 0, 11);
        map.settings.RandomizeSetting("playerEmitters", 0, 5);
        map.settings.RandomizeSetting("playerEmitterRate", 5, 16);
        map.settings.RandomizeSetting("plasma", 0, 20);
        map.settings.RandomizeSetting("playerLandStruc", 0, 35);
        map.settings.RandomizeSetting("emergent", -1, -1);
        // AMP GEMS
        map.settings.RandomizeSetting("ampGemFactory", 0, 15);

        // As in RandLandAllClicked, the UI is rebuilt from the randomized settings before the
        // player seed is replaced.
        SetUIFromSettings();

        playerSeedPanelManager.SetSeed(UnityEngine.Random.Range(0, int.MaxValue));

        suppressRefresh = false;

        Refresh();
    }

    public void RandEnemySeedClicked()
    {
        suppressRefresh = true;

        OnSettingsRandChanging();

        enemySeedPanelManager.SetSeed(UnityEngine.Random.Range(0, int.MaxValue));

        suppressRefresh = false;

        Refresh();
    }

    public void RandEnemyAllClicked()
    {
        suppressRefresh = true;

        OnSettingsRandChanging();

        map.settings.RandomizeSetting("enemyLocation", 8, 9);
        map.settings.RandomizeSetting("enemyEnergySources", 0, 6);
        map.settings.RandomizeSetting("enemyEnergySourceRate", 1, 4);
        map.settings.RandomizeSetting("enemyMinesBuilt", -1, -1);
        map.settings.RandomizeSetting("emitters", 1, 11);
        map.settings.RandomizeSetting("emitterDifficulty", -1, -1);
        map.settings.RandomizeSetting("stunnerSpawners", 0, 5);
        map.settings.RandomizeSetting("enemyLandStruc", 0, 20);
        map.settings.RandomizeSetting("enemyEmergent", -1, -1);
        map.settings.RandomizeSetting("enemyStruc", -1, -1);
        map.settings.RandomizeSetting("doppelSpawners", 0, 5);
        map.settings.RandomizeSetting("doppelType", -1, -1);
        map.settings.RandomizeSetting("doppelBehavior", -1, -1);
        map.settings.RandomizeSetting("shipSpawners", 0, 5);
        map.settings.RandomizeSetting("shipType", -1, -1);
        map.settings.RandomizeSetting("shipBehavior", -1, -1);

        // As in RandLandAllClicked, the UI is rebuilt from the randomized settings before the
        // enemy seed is replaced.
        SetUIFromSettings();

        enemySeedPanelManager.SetSeed(UnityEngine.Random.Range(0, int.MaxValue));

        suppressRefresh = false;

        Refresh();
    }

    public void RandAllSeedsClicked()
    {
        suppressRefresh = true;

        // One snapshot covers all three new seeds, so one Previous click restores all of them.
        OnSettingsRandChanging();

        landSeedPanelManager.SetSeed(UnityEngine.Random.Range(0, int.MaxValue));
        playerSeedPanelManager.SetSeed(UnityEngine.Random.Range(0, int.MaxValue));
        enemySeedPanelManager.SetSeed(UnityEngine.Random.Range(0, int.MaxValue));

        suppressRefresh = false;

        Refresh();
    }

    /// <summary>
    /// Each step refreshes and saves; one undo snapshot, the first step's, covers all three.
    /// </summary>
    public void RandEverythingClicked()
    {
        RandLandAllClicked();
        RandPlayerAllClicked();
        RandEnemyAllClicked();
        previousSettings.Pop();
        previousSettings.Pop();
    }

    public void ResetDefault()
    {
        // The snapshot comes first, so Previous can undo the reset.
        OnSettingsRandChanging();

        suppressRefresh = true;
        map.settings.Defaults(false);
        SetUIFromSettings();
        suppressRefresh = false;

        Refresh();
    }

    public void CopyToClipboardClicked()
    {
        KeyboardUtil.ClipboardCopy(map.settings.GetEncoding());
    }

    public void PasteFromClipboardClicked()
    {
        string data = KeyboardUtil.ClipboardPaste();

        // The UI and preview are rebuilt from map.settings whatever ReadEncoding returns, and
        // unlike SetData no fallback layout is applied.
        map.settings.ReadEncoding(data);
        SetUIFromSettings();
    }

    public void OverPreviewImage()
    {
        // Hovering doubles the preview's width; the next Refresh or OutPreviewImage shrinks it
        // back.
        previewImage.rectTransform.sizeDelta = new Vector2(600f, 336f);
    }

    public void OutPreviewImage()
    {
        previewImage.rectTransform.sizeDelta = new Vector2(300f, 168f);
    }
}
