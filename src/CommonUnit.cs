/*
 * Implements a generic unit whose look, text and behaviour are set at runtime. It has named image
 * slots holding child sprite objects, an optional floating label on the shared in-game canvas, an
 * optional pack receiver, and an edit handle in edit mode. subImages maps upper-case slot names to
 * ImageData, and SetImage creates or reuses each slot's object. The per-slot getters and setters
 * go through GetImageData, so they ignore or give defaults for absent or destroyed slots. The unit
 * registers in commonUnits in Awake and unregisters in DestroyUnit, and ReadData and WriteData
 * round-trip images under SIm and the receiver flag under cu_RP.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using NBT.Tags;

public class CommonUnit : UnitManager
{
    public GameObject customImagePrefab;
    public GameObject editHandlePrefab;
    private GameObject editHandle;

    /// <summary>
    /// Viewport coordinates, used only in screen mode. Update places the unit at this point of
    /// flatCanvasCamera each frame, so 0.5, 0.5 is the centre of the view.
    /// </summary>
    [System.NonSerialized]
    public float screenX;
    [System.NonSerialized]
    public float screenY;

    /// <summary>
    /// Keyed by upper-case slot name and created on the first SetImage. It can hold entries whose
    /// object is null after an image was set to NONE.
    /// </summary>
    Dictionary<string, ImageData> subImages;

    bool _receivesPackets;
    public bool receivesPackets
    {
        get
        {
            return _receivesPackets;
        }
        
        // Creates or destroys the receiver to match the value. GameUpdate requests a pack each
        // update only while the receiver exists.
        set
        {
            if(value && packReceiver == null)
            {
                packReceiver = new UnitPackReceiver(this);
            }
            else if(!value && packReceiver != null)
            {
                packReceiver.DestroyModule();
                packReceiver = null;
            }
            _receivesPackets = value;
        }
    }

    bool _screenMode;
    public bool screenMode
    {
        get { return _screenMode; }
        // Moves the whole hierarchy, inactive children included, to layer 8 in screen mode and
        // back to layer 0 otherwise.
        set
        {
            _screenMode = value;
            if(screenMode)
            {
                SetLayerRecursively(gameObject, 8);
            }
            else
            {
                SetLayerRecursively(gameObject, 0);
            }
        }
    }

    bool _visible = true;
    public override bool visible
    {
        get
        {
            return _visible;
        }
        // Shows or hides every slot's object along with the unit; SetImage also applies this flag
        // to new images.
        set
        {
            _visible = value;
            base.visible = value;
            if(subImages != null)
            {
                foreach(KeyValuePair<string, ImageData> kvp in subImages)
                {
                    if(kvp.Value.go != null)
                    {
                        kvp.Value.go.SetActive(visible);
                    }
                }
            }
        }
    }

    Text inGameText;

    float inGameTextX;
    float inGameTextY;

    public string text
    {
        get
        {
            if(inGameText == null) return string.Empty;
            return inGameText.text;
        }
        // Null leaves the text unchanged; any other value creates the label on first use.
        set
        {
            if(value != null)
            {
                if(inGameText == null) CreateInGameText();
                inGameText.text = value;
            }
        }
    }

    public float textSize
    {
        get
        {
            if(inGameText == null) return 1;
            return inGameText.fontSize;
        }
        // The font size is truncated to an integer, so 12.7 becomes 12. Reading it with no label
        // returns 1.
        set
        {
            if(inGameText == null) CreateInGameText();
            inGameText.fontSize = (int)value;
        }
    }

    public Color textColor
    {
        get
        {
            if(inGameText == null) return Color.white;
            return inGameText.color;
        }
        set
        {
            if(inGameText == null) CreateInGameText();
            inGameText.color = value;
        }
    }

    /// <summary>
    /// Offset from the unit's position, applied in LateUpdate. The getter reports 0 while no label
    /// exists, even if an offset was stored.
    /// </summary>
    public float textX
    {
        get
        {
            if(inGameText != null)
            {
                return inGameTextX;
            }
            else return 0;
        }
        set
        {
            if(inGameText == null) CreateInGameText();
            inGameTextX = value;
        }
    }

    public float textY
    {
        get
        {
            if(inGameText != null)
            {
                return inGameTextY;
            }
            else return 0;
        }
        set
        {
            if(inGameText == null) CreateInGameText();
            inGameTextY = value;
        }
    }

    /// <summary>
    /// Rotation of text in radians
    /// </summary>
    public float textRotation
    {
        get
        {
            if(inGameText == null) return 0;
            return inGameText.transform.eulerAngles.z * Mathf.Deg2Rad;
        }
        // Converts radians to degrees, and resets the rotation to 0 if the assignment throws. The
        // getter reads eulerAngles, which Unity reports as 0 to 360 degrees, so setting -π/2 reads
        // back as 3π/2.
        set
        {
            if(inGameText == null) CreateInGameText();
            try
            {
                inGameText.transform.eulerAngles = new Vector3(0, 0, value * Mathf.Rad2Deg);
            }
            catch(System.Exception)
            {
                inGameText.transform.eulerAngles = new Vector3(0, 0, 0);
            }
        }
    }

    /// <summary>
    /// The order lives on a Canvas component on the label object.
    /// </summary>
    public int textOrder
    {
        get
        {
            if(inGameText != null)
            {
                return inGameText.gameObject.GetComponent<Canvas>().sortingOrder;
            }
            return 0;
        }
        set
        {
            if(inGameText == null) CreateInGameText();
            inGameText.gameObject.GetComponent<Canvas>().sortingOrder = value;
        }
    }

    bool lastEnemy = true;

    /// <summary>
    /// Instantiates the label from the shared prefab under the in-game canvas, empty and white;
    /// later calls do nothing.
    /// </summary>
    void CreateInGameText()
    {
        if(inGameText == null)
        {
            inGameText = Instantiate(GameSpace.instance.inGameTextPrefab);
            inGameText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);
            inGameText.text = string.Empty;
            inGameText.color = Color.white;
        }
    }

    /// <summary>
    /// Applies layerNumber to go and every descendant, including inactive ones; a null go is
    /// ignored.
    /// </summary>
    public void SetLayerRecursively(GameObject go, int layerNumber)
    {
        if(go == null) return;
        foreach(Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }

    /// <summary>
    /// After base setup the unit registers in commonUnits and gets the DEFAULT image in the MAIN
    /// slot. Later SetImage calls and loads for MAIN reuse that object.
    /// </summary>
    public override void Awake()
    {
        WIDTH = 5;
        HEIGHT = 5;
        base.Awake();
        isBuilding = false;
        enemy = true;
        GameSpace.instance.commonUnits.Add(this);
        
        SetImage("DEFAULT");
    }

    public override void Start()
    {
        base.Start();
        
        if(GameSpace.editMode)
        {
            ShowEditHandle();
        }
    }
    
    int temporaryHideEditHandleCounter = 0;
    /// <summary>
    /// Hides the handle for two Update calls in edit mode: Update counts 2 to 1 to 0 and
    /// reactivates the handle at 0.
    /// </summary>
    public void TemporaryHideEditHandle()
    {
        if(editHandle != null)
        {
            editHandle.gameObject.SetActive(false);
            temporaryHideEditHandleCounter = 2;
        }
    }
    
    /// <summary>
    /// Creates the handle once, as a child at local z 0.1, and sizes it from WIDTH and HEIGHT.
    /// </summary>
    public void ShowEditHandle()
    {
        if(editHandle == null)
        {
            editHandle = Instantiate(editHandlePrefab);
            editHandle.transform.parent = transform;
            editHandle.transform.localPosition = new Vector3(0,0,0.1f);
            SetEditHandleScale();
        }
    }

    public void HideEditHandle()
    {
        if(editHandle != null)
        {
            editHandle.SetActive(false);
            Destroy(editHandle);
            editHandle = null;
        }
    }
    
    /// <summary>
    /// Scales the handle to two thirds of the unit size, treating each side as at least 1. WIDTH 5
    /// gives 10/3 ≈ 3.33, and WIDTH 0 gives 2/3.
    /// </summary>
    public void SetEditHandleScale()
    {
        if(editHandle != null)
        {
            float w = (float)WIDTH;
            if(w < 1) w = 1;
            float h = (float)HEIGHT;
            if(h < 1) h = 1;
            
            editHandle.transform.localScale = new Vector3((2 * w) / 3, (2 * h) / 3, 1);
        }
    }
    
    public override void Update()
    {
        base.Update();
        
        if(screenMode)
        {
            Vector3 pos = GameSpace.instance.flatCanvasCamera.ViewportToWorldPoint(new Vector3(screenX, screenY, 500.0f));
            transform.position = pos;
        }
        
        // In edit mode the handle scale is refreshed every frame, so changes to WIDTH and HEIGHT
        // show at once.
        if(GameSpace.editMode)
        {
            if(temporaryHideEditHandleCounter > 0)
            {
                temporaryHideEditHandleCounter--;
                if(temporaryHideEditHandleCounter == 0 && editHandle != null)
                {
                    editHandle.gameObject.SetActive(true);
                }
            }
            
            SetEditHandleScale();
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        if(inGameText != null)
        {
            // The label tracks the unit each frame: its local position is set to the unit's world
            // position plus the text offsets.
            inGameText.rectTransform.localPosition = (transform.position + new Vector3(inGameTextX, inGameTextY, 0));
        }
    }

    // Called from place mode ship placement update, if a common module does have a game update in this mode
    public void PausedGameUpdate()
    {
        // Runs the unit's cores from a snapshot array, so cores added or removed during the loop
        // don't affect this pass. It stops as soon as one of them kills the unit.
        if(crplCores != null)
        {
            CrplCore[] cores = crplCores.ToArray();
            foreach(CrplCore core in cores)
            {
                core.GameUpdate(false, true);
                if(dead) break;
            }
        }
    }

    public override void GameUpdate()
    {
        base.GameUpdate();
        
        if(packReceiver != null)
        {
            packReceiver.RequestPack();
        }
    }

    public override void DestroyUnit(bool editMode = false)
    {
        base.DestroyUnit(editMode);

        // After the base teardown the label is destroyed and the unit is unregistered. The
        // explosion effect and sound play only outside edit mode.
        if(inGameText != null)
        {
            // The text's GameObject is destroyed along with the Text component.
            Destroy(inGameText.gameObject);
        }

        GameSpace.instance.commonUnits.Remove(this);
        if(!editMode)
        {
            Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(transform.position.x, transform.position.y, -10), Quaternion.identity);
            AudioController.Play("GiantExplosion");
        }
    }

    public void SetSortingLayerName(string slot, string value)
    {
        // This accessor and the ones below do nothing, or return defaults, for unknown slots or
        // slots whose object is gone.
        ImageData idat = GetImageData(slot);
        if(idat != null)
        {
            idat.go.GetComponent<Renderer>().sortingLayerName = value;
        }
    }

    public string GetSortingLayerName(string slot)
    {
        ImageData idat = GetImageData(slot);
        if(idat != null)
        {
            return idat.go.GetComponent<Renderer>().sortingLayerName;
        }
        return string.Empty;
    }

    public void SetSortingOrder(string slot, int value)
    {
        ImageData idat = GetImageData(slot);
        if(idat != null)
        {
            idat.go.GetComponent<Renderer>().sortingOrder = value;
        }
    }

    public int GetSortingOrder(string slot)
    {
        ImageData idat = GetImageData(slot);
        if(idat != null)
        {
            return idat.go.GetComponent<Renderer>().sortingOrder;
        }
        return 0;
    }

    public void SetColor(string slot, Color value)
    {
        ImageData idat = GetImageData(slot);
        if(idat != null)
        {
            idat.go.GetComponent<CustomImageManager>().SetColor(value);
        }
    }

    public Color GetColor(string slot)
    {
        ImageData idat = GetImageData(slot);
        if(idat != null)
        {
            return idat.go.GetComponent<CustomImageManager>().GetColor();
        }
        return Color.white;
    }

    public void SetScale(string slot, float sx, float sy)
    {
        // Stores half the given scale, so sx 2 sets localScale.x to 1. GetScale doubles it back,
        // and reports 1, 1 for a missing slot.
        ImageData idat = GetImageData(slot);
        if(idat != null)
        {
            idat.go.transform.localScale = new Vector3(sx * 0.5f, sy * 0.5f, 1);
        }
    }

    public void SetScaleX(string slot, float sx)
    {
        ImageData idat = GetImageData(slot);
        if(idat != null)
        {
            idat.go.transform.localScale = new Vector3(sx * 0.5f, idat.go.transform.localScale.y, 1);
        }
    }

    public void SetScaleY(string slot, float sy)
    {
        ImageData idat = GetImageData(slot);
        if(idat != null)
        {
            idat.go.transform.localScale = new Vector3(idat.go.transform.localScale.x, sy * 0.5f, 1);
        }
    }

    public void GetScale(string slot, out float sx, out float sy)
    {
        ImageData idat = GetImageData(slot);
        if(idat != null)
        {
            sx = idat.go.transform.localScale.x * 2;
            sy = idat.go.transform.localScale.y * 2;
        }
        else
        {
            sx = 1;
            sy = 1;
        }
    }

    /// <summary>
    /// A null or empty slot means MAIN; any other slot must pass IsAlphaNum, or the call returns
    /// null. Once 1024 entries exist, every call returns null, even for an existing slot. NONE, in
    /// any case, destroys the slot's object but keeps an entry with a null object.
    /// </summary>
    public ImageData SetImage(string image, string slot = null)
    {
        if(slot == null || slot == string.Empty)
        {
            slot = "MAIN";
        }
        else if(!IsAlphaNum(slot))
        {
            return null;
        }

        if(subImages != null && subImages.Count > 1023) return null;

        slot = slot.ToUpper();

        GameObject customImage = null;
        if(subImages == null)
        {
            subImages = new Dictionary<string, ImageData>();
        }

        if(image.ToUpper() == "NONE")
        {
            if(subImages.ContainsKey(slot) && subImages[slot].go != null)
            {
                Destroy(subImages[slot].go);
            }
            ImageData newDat = new ImageData(slot, image, null);
            subImages[slot] = newDat;
            return newDat;
        }

        // An existing live object is reused and keeps its transform and colour; otherwise a new
        // child is made at the unit's origin.
        if(!subImages.ContainsKey(slot) || (subImages.ContainsKey(slot) && subImages[slot].go == null))
        {
            customImage = Instantiate(customImagePrefab);
            customImage.transform.parent = transform;
            customImage.transform.localPosition = new Vector3(0,0,0);
        }
        else
        {
            customImage = subImages[slot].go;
        }

        ImageData dat = new ImageData(slot, image, customImage);
        subImages[slot] = dat;

        CustomImageManager cim = dat.go.GetComponent<CustomImageManager>();
        // An unknown image name leaves the object's UVs and material as they were. The material
        // flag depends on a lower-case pp suffix and is checked case-sensitively.
        if(GameSpace.instance.customImages.uvsDict.ContainsKey(image.ToUpper()))
        {
            cim.SetUVs(GameSpace.instance.customImages.uvsDict[image.ToUpper()]);
            cim.SetMaterial(image.EndsWith("pp"));
        }
        
        dat.go.SetActive(visible);
        return dat;
    }

    /// <summary>
    /// Destroys every slot object except MAIN and empties the map. MAIN is restored only if its
    /// object still exists.
    /// </summary>
    public void RemoveImages()
    {
        if(subImages == null) return;

        ImageData mainImage = GetImageData("MAIN");
        foreach(KeyValuePair<string, ImageData> kvp in subImages)
        {
            if(kvp.Value != mainImage && kvp.Value.go != null)
            {
                Destroy(kvp.Value.go);
            }
        }
        subImages.Clear();

        if(mainImage != null) subImages.Add("MAIN", mainImage);
    }

    public void RemoveAllImages()
    {
        if(subImages == null) return;

        foreach(KeyValuePair<string, ImageData> kvp in subImages)
        {
            if(kvp.Value.go != null)
            {
                Destroy(kvp.Value.go);
            }
        }
        subImages.Clear();
    }

    /// <summary>
    /// Returns null when the map is missing, the upper-cased slot is absent, or its object is null,
    /// so NONE slots count as missing.
    /// </summary>
    public ImageData GetImageData(string slot)
    {
        string key = slot.ToUpper();
        if(subImages == null) return null;
        if(!subImages.ContainsKey(key)) return null;
        ImageData dat = subImages[key];
        if(dat.go == null) return null;
        return dat;
    }

    /// <summary>
    /// Returns the live dictionary, not a copy; it is null before the first SetImage.
    /// </summary>
    public Dictionary<string, ImageData> GetImages()
    {
        return subImages;
    }

    /// <summary>
    /// Pairs a slot name and an image name with the child object showing them. Its data uses
    /// one-letter keys: i image, l slot, p position, s scale, r rotation, c RGBA colour, n sorting
    /// layer, o sorting order.
    /// </summary>
    public class ImageData
    {
        public string slot;
        public string image;
        public GameObject go;

        public ImageData() { }
        public ImageData(string slot, string image, GameObject go)
        {
            this.slot = slot;
            this.image = image;
            this.go = go;
        }

        /// <summary>
        /// Every key is optional. Transform, colour and sorting values apply only when the object
        /// exists, and rotation is read as world eulerAngles.
        /// </summary>
        public void ReadData(Tag tag)
        {
            if((tag as TagCompound).Contains("i")) image = (string)tag["i"];
            if((tag as TagCompound).Contains("l")) slot = (string)tag["l"];

            if(go != null)
            {
                if((tag as TagCompound).Contains("p")) go.transform.localPosition = (Vector3)tag["p"];
                if((tag as TagCompound).Contains("s")) go.transform.localScale = (Vector3)tag["s"];
                if((tag as TagCompound).Contains("r")) go.transform.eulerAngles = (Vector3)tag["r"];
            }

            if((tag as TagCompound).Contains("c") && go != null)
            {
                float[] col = (float[])tag["c"];
                go.GetComponent<CustomImageManager>().SetColor(new Color(col[0], col[1], col[2], col[3]));
            }

            if(go != null)
            {
                Renderer rend = go.GetComponent<Renderer>();
                if((tag as TagCompound).Contains("n"))
                {
                    rend.sortingLayerName = (string)tag["n"];
                }
                if((tag as TagCompound).Contains("o"))
                {
                    rend.sortingOrder = (int)tag["o"];
                }
            }
        }

        public TagCompound WriteData()
        {
            TagCompound tag = new TagCompound();

            tag["i"] = new TagString(image);
            tag["l"] = new TagString(slot);

            if(go != null)
            {
                tag["p"] = new TagVector3(go.transform.localPosition);
                tag["s"] = new TagVector3(go.transform.localScale);
                tag["r"] = new TagVector3(go.transform.eulerAngles);
            }
            else
            {
                // With no object, identity transforms and white are written so the entry still
                // round-trips.
                tag["p"] = new TagVector3(Vector3.zero);
                tag["s"] = new TagVector3(Vector3.one);
                tag["r"] = new TagVector3(Vector3.zero);
            }

            if(go != null)
            {
                Color col = go.GetComponent<CustomImageManager>().GetColor();
                tag["c"] = new TagFloatArray(new float[] { col.r, col.g, col.b, col.a });

                Renderer rend = go.GetComponent<Renderer>();
                string layerName = rend.sortingLayerName;
                int order = rend.sortingOrder;

                // Layer and order are written only when they differ from the defaults. On load, a
                // missing key leaves the renderer's current value.
                if(layerName != "Default")
                {
                    tag["n"] = new TagString(layerName);
                }
                if(order != 0)
                {
                    tag["o"] = new TagInt(order);
                }
            }
            else
            {
                tag["c"] = new TagFloatArray(new float[] { 1, 1, 1, 1 });
            }

            return tag;
        }
    }

    /// <summary>
    /// True for one or more ASCII letters, digits or underscores: LEG_2 passes, but a-b and an
    /// empty string fail.
    /// </summary>
    public bool IsAlphaNum(string s)
    {
        return System.Text.RegularExpressions.Regex.IsMatch(s, @"^[a-zA-Z0-9_]+$");
    }

    public override UnitManager CreateClonedUnit(int cellX, int cellY)
    {
        return GameSpace.instance.gameControls.CreateCommonUnit(cellX, cellY);
    }

    /// <summary>
    /// Copies each live slot to the clone through SetImage, then copies its local transform and
    /// colour; sorting layer and order are not copied.
    /// </summary>
    public override void CloneUnitSettings(UnitManager um)
    {
        base.CloneUnitSettings(um);

        CommonUnit cu = um as CommonUnit;
        Dictionary<string, ImageData> srcImages = GetImages();
        foreach(KeyValuePair<string, ImageData> kvp in srcImages)
        {
            if(kvp.Value.go != null)
            {
                ImageData dat = cu.SetImage(kvp.Value.image, kvp.Value.slot);
                dat.go.transform.localPosition = kvp.Value.go.transform.localPosition;
                dat.go.transform.localRotation = kvp.Value.go.transform.localRotation;
                dat.go.transform.localScale = kvp.Value.go.transform.localScale;
                dat.go.GetComponent<CustomImageManager>().SetColor(kvp.Value.go.GetComponent<CustomImageManager>().GetColor());
            }
        }
    }

    public override string GetDataName()
    {
        return "CommonUnit";
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);

        if((tag as TagCompound).Contains("SIm"))
        {
            if(subImages == null) subImages = new Dictionary<string, ImageData>();

            TagCompound imageData = (TagCompound)tag["SIm"];
            // Each saved entry is replayed through SetImage and then through that entry's
            // ReadData. The slot defaults to MAIN, and a MAIN entry reuses the object made in
            // Awake.
            foreach(KeyValuePair<string, Tag> kvp in imageData)
            {
                string image = null;
                string slot = "MAIN";

                if((kvp.Value as TagCompound).Contains("i"))
                {
                    image = (string)kvp.Value["i"];
                }
                if((kvp.Value as TagCompound).Contains("l"))
                {
                    slot = (string)kvp.Value["l"];
                }

                // Entries without an image are skipped
                if(image != null)
                {
                    ImageData dat = SetImage(image, slot);
                    if(dat != null)
                    {
                        dat.ReadData(kvp.Value);
                    }
                }
            }
        }

        if((tag as TagCompound).Contains("cu_RP"))
        {
            // Set only when the key is present; otherwise the current receiver state stays.
            receivesPackets = (byte)tag["cu_RP"] != 0;
        }
    }

    public override TagCompound WriteData()
    {
        TagCompound tag = base.WriteData();

        if(subImages != null)
        {
            TagCompound imageData = new TagCompound();
            foreach(KeyValuePair<string, ImageData> kvp in subImages)
            {
                imageData[kvp.Key] = kvp.Value.WriteData();
            }
            tag["SIm"] = imageData;
        }

        if(receivesPackets)
        {
            // The key is written only when the flag is true, so a saved value is always 1.
            tag["cu_RP"] = new TagByte((byte)(receivesPackets ? 1 : 0));
        }

        return tag;
    }
}
