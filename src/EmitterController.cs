/*
 * Maintains one emitter's contribution to a shared per-cell force grid on GameSpace. Non-enemy
 * emitters write to the red grid and enemy emitters to the blue one. GameUpdate watches grid
 * position, rotation, rounded upgrade efficiency and fire mode; when any of these changes, it
 * subtracts the previous contribution and adds a new one. The previous contribution is removed
 * using the position, rotation, mode and amount stored when it was deployed. Update keeps
 * visibility, the floating percentage text and the two direction lines in step each frame.
 * ReadData and WriteData persist rotation and fire mode as tags, and ReadData may deploy the field
 * immediately on load.
 */
using UnityEngine;
using NBT;
using NBT.Tags;
using UnityEngine.UI;

public class EmitterController : MonoBehaviour
{
	public GravityWell emitter;

	[System.NonSerialized]
	public FIRE_MODE fireMode;

	[System.NonSerialized]
	public int R = 20;

	[System.NonSerialized]
	public float STRENGTH = 0.18f;

	/// <summary>
	/// True while this emitter's vectors are added to the grid; DeployField uses it so that a
	/// contribution is added once and removed once.
	/// </summary>
	private bool deployed;
	private int[] deployedFields;
	/// <summary>
	/// These record what is currently in the grid, so it can be subtracted exactly after the
	/// emitter has moved or turned; -1 means nothing is deployed.
	/// </summary>
	private int fieldDeployedX = -1;
	private int fieldDeployedY = -1;
	private Quaternion fieldDeployedRotation = Quaternion.identity;
	private FIRE_MODE fieldDeployedFireMode = FIRE_MODE.OFF;
	private Text inGameText;
	private tk2dSprite sprite;
	/// <summary>
	/// Starts at -1 so that the first visible GameUpdate finds a non-negative efficiency different
	/// from it and sets the text and colour.
	/// </summary>
	private float lastEfficiency = -1;
	private int lastGameSpaceX = -1;
	private int lastGameSpaceY = -1;
	private Quaternion lastRotation;
	private SimpleLineManager currentDirectionLine;
	private SimpleLineManager newDirectionLine;
	private Quaternion lastCurrentLineRotation = Quaternion.identity;
	private Vector2 lastNewLinePosition = Vector2.zero;
	/// <summary>
	/// The rounded efficiency used for the current deployment; undeploying passes it back so the
	/// subtracted vectors match the added ones.
	/// </summary>
	private float lastAmt;

	[System.NonSerialized]
	public Vector2 newLinePosition;

	/// <summary>
	/// An x of float.MaxValue means there is no target; GameUpdate turns the emitter only when x is
	/// below it.
	/// </summary>
	[System.NonSerialized]
	public Vector2 targetLinePosition = new Vector2(float.MaxValue, float.MaxValue);

	public bool enemy
	{
		get
		{
			return emitter.enemy;
		}
	}

	public bool visible
	{
		get
		{
			return gameObject.activeSelf;
		}
		set
		{
			// SetActive is called only when the active state actually changes.
			if (!gameObject.activeSelf && value)
			{
				gameObject.SetActive(value);
			}
			else if (gameObject.activeSelf && !value)
			{
				gameObject.SetActive(value);
			}
		}
	}

	public int gameSpaceX
	{
		get
		{
			return emitter.gameSpaceX;
		}
	}

	public int gameSpaceY
	{
		get
		{
			return emitter.gameSpaceY;
		}
	}

	private bool _editing;
	public bool editing
	{
		get
		{
			return _editing;
		}
		set
		{
			// CreateLines runs first because DestroyEmitterController sets the lines to null, and
			// newDirectionLine is dereferenced just below.
			CreateLines();
			_editing = value;
			newDirectionLine.enabled = value;
		}
	}

	/// <summary>
	/// Creates this when it is first needed
	/// </summary>
	private void CreateLines()
	{
		if (currentDirectionLine == null)
		{
			currentDirectionLine = ((GameObject)Instantiate(GameSpace.instance.simpleLinePrefab)).GetComponent<SimpleLineManager>();
			currentDirectionLine.enabled = false;
			currentDirectionLine.startColor = new Color(0.7f, 0.7f, 1, 0.5f);
			currentDirectionLine.enabled = false;
		}
		if (newDirectionLine == null)
		{
			newDirectionLine = ((GameObject)Instantiate(GameSpace.instance.simpleLinePrefab)).GetComponent<SimpleLineManager>();
			newDirectionLine.startColor = new Color(1, 1, 1, 0.5f);
			newDirectionLine.enabled = false;
		}
	}

	// Use this for initialization
	void Awake()
	{
		sprite = GetComponent<tk2dSprite>();
		CreateLines();
	}

	private void OnDisable()
	{
		// The text sits on a shared canvas rather than under this object, so it is moved
		// off-screen instead of being hidden with it.
		if (inGameText != null)
		{
			inGameText.rectTransform.localPosition = new Vector3(-99999, 0, 0);
		}
	}

	public void Update()
	{
		bool show = UpgradeManager.instance.GetLevel(UpgradeManager.TYPE.EMITTER) > 0;
		visible = !enemy && show;
		if (inGameText != null)
		{
			if (visible)
			{
				inGameText.rectTransform.localPosition = transform.position + new Vector3(0, 15);
			}
			else
			{
				inGameText.rectTransform.localPosition = new Vector3(-99999, 0, 0);
			}
		}
		// The lines are rebuilt only when their input changes, and they extend 10000 units so they
		// read as rays; at 90° the end is position + (0, 10000).
		if (transform.rotation != lastCurrentLineRotation)
		{
			lastCurrentLineRotation = transform.rotation;
			float newAngle = Mathf.Deg2Rad * transform.eulerAngles.z;
			Vector3 currentTarget = transform.position + new Vector3(10000 * Mathf.Cos(newAngle), 10000 * Mathf.Sin(newAngle));
			currentDirectionLine.SetPositions(transform.position, currentTarget);
		}
		if (newLinePosition != lastNewLinePosition)
		{
			lastNewLinePosition = newLinePosition;
			// Atan2 of the offset to newLinePosition aims the ray through that point and on past
			// it.
			float newAngle = Mathf.Atan2(newLinePosition.y - transform.position.y, newLinePosition.x - transform.position.x);
			Vector3 newTarget = transform.position + new Vector3(10000 * Mathf.Cos(newAngle), 10000 * Mathf.Sin(newAngle));
			newDirectionLine.SetPositions(transform.position, newTarget);
		}
	}

	public void GameUpdate()
	{
		if (enemy)
		{
			// Enemy emitters never deploy or redeploy from here.
			return;
		}
		bool show = UpgradeManager.instance.GetLevel(UpgradeManager.TYPE.EMITTER) > 0;
		float eff = UpgradeManager.instance.GetEfficiency(UpgradeManager.TYPE.EMITTER);
		visible = !enemy && show;
		if (visible && eff != lastEfficiency)
		{
			if (eff < 1)
			{
				// An efficiency of 0.456 shows "46%" and dims the sprite to 0.3 alpha; full
				// efficiency clears the text.
				SetInGameText((Mathf.RoundToInt(eff * 100)).ToString() + "%");
				sprite.color = new Color(1, 1, 1, 0.3f);
			}
			else
			{
				SetInGameText(string.Empty);
				sprite.color = new Color(1, 1, 1, 1);
			}
			lastEfficiency = eff;
		}

		if (visible && targetLinePosition.x < float.MaxValue)
		{
			float newAngle = Mathf.Atan2(targetLinePosition.y - transform.position.y, targetLinePosition.x - transform.position.x);
			transform.eulerAngles = new Vector3(0, 0, (newAngle) * Mathf.Rad2Deg);
		}

		float roundedEfficiency = GetRoundedEfficiency();

		// The last test compares fireMode with the mode actually in the grid (OFF when nothing is
		// deployed), so changing the mode alone triggers a redeploy.
		if (gameSpaceX != lastGameSpaceX || gameSpaceY != lastGameSpaceY || transform.rotation != lastRotation || roundedEfficiency != lastAmt || fireMode != (deployed ? fieldDeployedFireMode : FIRE_MODE.OFF))
		{
			lastRotation = transform.rotation;
			lastGameSpaceX = gameSpaceX;
			lastGameSpaceY = gameSpaceY;
			// The old field must be removed with the old lastAmt before lastAmt is updated;
			// otherwise the wrong amount would be subtracted.
			DeployField(fieldDeployedX, fieldDeployedY, lastAmt, fieldDeployedRotation, false);
			lastAmt = roundedEfficiency;
			if (fireMode != FIRE_MODE.OFF && visible && roundedEfficiency > 0)
			{
				DeployField(gameSpaceX, gameSpaceY, roundedEfficiency, transform.rotation, true);
			}
		}
	}

	private void SetInGameText(string val)
	{
		// Don't create this text unless we really want it
		if (inGameText == null)
		{
			// Created lazily and parented to the shared in-game canvas.
			inGameText = (Text)Instantiate(GameSpace.instance.inGameTextPrefab);
			inGameText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);
			inGameText.text = string.Empty;
			inGameText.color = Color.white;
		}
		inGameText.text = val;
	}

	/// <summary>
	/// Each in-grid cell strictly inside radius R, except the centre, gets a vector pointing toward
	/// the centre with length STRENGTH*amt/distance. For a cell 3 to the right, (-3,0)/9 gives
	/// (-1/3,0)*STRENGTH*amt.
	/// </summary>
	private void DeployRadialField(int gameSpaceX, int gameSpaceY, float amt, bool deploy)
	{
		for (int j = gameSpaceY - R; j <= gameSpaceY + R; j++)
		{
			for (int i = gameSpaceX - R; i <= gameSpaceX + R; i++)
			{
				if (i >= 0 && j >= 0 && i < GameSpace.GRID_MODULEGRIDWIDTH && j < GameSpace.GRID_MODULEGRIDHEIGHT)
				{
					int distance2 = (gameSpaceX - i) * (gameSpaceX - i) + (gameSpaceY - j) * (gameSpaceY - j);
					if (distance2 < R * R && distance2 != 0)
					{
						float deltaX = (gameSpaceX - i);
						float deltaY = (gameSpaceY - j);
						deltaX = (deltaX / distance2) * STRENGTH * amt;
						deltaY = (deltaY / distance2) * STRENGTH * amt;
						SetFieldCell(i, j, deltaX, deltaY, deploy);
					}
				}
			}
		}
	}

	/// <summary>
	/// Steps R+1 grid lengths from the centre of the emitter's cell along its heading. At each step
	/// the line cell and one cell on each side push along the heading, while the cells two away
	/// push 45° inward. A cell hit by several steps receives each push.
	/// </summary>
	private void DeployProjectionField(int gameSpaceX, int gameSpaceY, float amt, Quaternion rotation, bool deploy)
	{
		float r = rotation.eulerAngles.z * Mathf.Deg2Rad;
		float vecX = Mathf.Cos(r);
		float vecY = Mathf.Sin(r);
		float adjacentVecX = Mathf.Cos(r + Mathf.PI / 2) * GameSpace.GRID_SIZE;
		float adjacentVecY = Mathf.Sin(r + Mathf.PI / 2) * GameSpace.GRID_SIZE;
		float startX = gameSpaceX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
		float startY = gameSpaceY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
		float magnitude = STRENGTH * amt;
		for (int i = 0; i <= R; i++)
		{
			float x = startX + vecX * i * GameSpace.GRID_SIZE;
			float y = startY + vecY * i * GameSpace.GRID_SIZE;
			int im = (int)(x / GameSpace.GRID_SIZE);
			int jm = (int)(y / GameSpace.GRID_SIZE);
			SetFieldCell(im, jm, vecX * magnitude, vecY * magnitude, deploy);
			SetFieldCell((int)((x + adjacentVecX) / GameSpace.GRID_SIZE), (int)((y + adjacentVecY) / GameSpace.GRID_SIZE), vecX * magnitude, vecY * magnitude, deploy);
			SetFieldCell((int)((x - adjacentVecX) / GameSpace.GRID_SIZE), (int)((y - adjacentVecY) / GameSpace.GRID_SIZE), vecX * magnitude, vecY * magnitude, deploy);
			SetFieldCell((int)((x + adjacentVecX * 2) / GameSpace.GRID_SIZE), (int)((y + adjacentVecY * 2) / GameSpace.GRID_SIZE), Mathf.Cos(r - Mathf.PI / 4) * magnitude, Mathf.Sin(r - Mathf.PI / 4) * magnitude, deploy);
			SetFieldCell((int)((x - adjacentVecX * 2) / GameSpace.GRID_SIZE), (int)((y - adjacentVecY * 2) / GameSpace.GRID_SIZE), Mathf.Cos(r + Mathf.PI / 4) * magnitude, Mathf.Sin(r + Mathf.PI / 4) * magnitude, deploy);
		}
	}

	private void DeployField(int gameSpaceX, int gameSpaceY, float amt, Quaternion rotation, bool deploy)
	{
		// A negative X is the "nothing deployed" marker, so there is nothing to add or remove.
		if (gameSpaceX < 0)
		{
			return;
		}

		if (deploy && deployed)
		{
			return;
		}
		if (!deploy && !deployed)
		{
			return;
		}
		deployed = deploy;

		if (deploy)
		{
			if (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.IN)
			{
				DeployRadialField(gameSpaceX, gameSpaceY, amt, deploy);
			}
			if (fireMode == FIRE_MODE.ON)
			{
				DeployProjectionField(gameSpaceX, gameSpaceY, amt, rotation, deploy);
			}
		}
		else
		{
			// Undeploying follows the stored mode, not the current fireMode, so it removes exactly
			// what was added even after the mode has changed.
			if (fieldDeployedFireMode == FIRE_MODE.ON)
			{
				DeployProjectionField(gameSpaceX, gameSpaceY, amt, rotation, deploy);
			}
			if (fieldDeployedFireMode == FIRE_MODE.ON || fieldDeployedFireMode == FIRE_MODE.IN)
			{
				DeployRadialField(gameSpaceX, gameSpaceY, amt, deploy);
			}
		}

		// We want to track these for the future, for being able to undeploy without space updates
		if (deploy)
		{
			fieldDeployedX = gameSpaceX;
			fieldDeployedY = gameSpaceY;
			fieldDeployedRotation = rotation;
			fieldDeployedFireMode = fireMode;
		}
		else
		{
			// fieldDeployedFireMode is kept, but GameUpdate ignores it while deployed is false.
			fieldDeployedX = -1;
			fieldDeployedY = -1;
			fieldDeployedRotation = Quaternion.identity;
		}
	}

	private void SetFieldCell(int i, int j, float deltaX, float deltaY, bool deploy)
	{
		// Cells outside the grid are skipped, so fields near the edges are clipped.
		if (i < 0 || j < 0 || i >= GameSpace.GRID_MODULEGRIDWIDTH || j >= GameSpace.GRID_MODULEGRIDHEIGHT)
		{
			return;
		}

		Vector3 vector = new Vector3(deltaX, deltaY);
		Vector3 cellVector;
		if (enemy)
		{
			// The grid is a flat row-major array indexed by i + j*width.
			cellVector = GameSpace.instance.fields.blueModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH];
		}
		else
		{
			cellVector = GameSpace.instance.fields.redModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH];
		}
		if (deploy)
		{
			cellVector += vector;
		}
		else
		{
			cellVector -= vector;
		}
		// Components within 0.00001 of zero are snapped to zero, so float residue left by repeated
		// add and subtract cycles (for example 0.18 - 0.18) does not linger.
		if (cellVector.x > -0.00001f && cellVector.x < 0.00001f)
		{
			if (cellVector.y > -0.00001f && cellVector.y < 0.00001f)
			{
				cellVector = Vector3.zero;
			}
			else
			{
				cellVector = new Vector3(0, cellVector.y);
			}
		}
		else
		{
			if (cellVector.y > -0.00001f && cellVector.y < 0.00001f)
			{
				cellVector = new Vector3(cellVector.x, 0);
			}
		}
		if (enemy)
		{
			GameSpace.instance.fields.blueModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH] = cellVector;
		}
		else
		{
			GameSpace.instance.fields.redModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH] = cellVector;
		}
	}

	public void DestroyEmitterController()
	{
		// The field is removed before the helper objects are destroyed; the lines are nulled so
		// CreateLines can rebuild them later.
		DeployField(fieldDeployedX, fieldDeployedY, lastAmt, fieldDeployedRotation, false);
		if (inGameText != null)
		{
			Destroy(inGameText.gameObject);
		}
		if (currentDirectionLine != null)
		{
			Destroy(currentDirectionLine.gameObject);
			currentDirectionLine = null;
		}
		if (newDirectionLine != null)
		{
			Destroy(newDirectionLine.gameObject);
			newDirectionLine = null;
		}
	}

	#region Serialization

	/// <summary>
	/// ON applies both the radial and projection fields, IN only the radial one, and OFF neither;
	/// saved data stores these as ints, so their order matters.
	/// </summary>
	public enum FIRE_MODE
	{
		ON,
		IN,
		OFF
	};

	private float GetRoundedEfficiency()
	{
		bool show = UpgradeManager.instance.GetLevel(UpgradeManager.TYPE.EMITTER) > 0;
		float eff = UpgradeManager.instance.GetEfficiency(UpgradeManager.TYPE.EMITTER);
		if (!show)
		{
			return 0;
		}
		// Efficiency is truncated to steps of 0.05 and then curved by (25^a - 1)/24, which maps 0
		// to 0 and 1 to 1. For 0.53, a is 0.5 and the result is (5-1)/24 ≈ 0.167.
		float ax = (int)(eff * 20.0f);
		float a = ax / 20.0f;
		return ((Mathf.Pow(25, a)) - 1) / 24.0f;
	}

	public void ReadData(Tag tag)
	{
		// Expects the "r" and "FM" tags that WriteData produces.
		transform.rotation = (Quaternion)tag["r"];
		fireMode = (FIRE_MODE)(int)tag["FM"];
		bool show = UpgradeManager.instance.GetLevel(UpgradeManager.TYPE.EMITTER) > 0;
		float eff = UpgradeManager.instance.GetEfficiency(UpgradeManager.TYPE.EMITTER);
		bool vis = !enemy && show;
		// On load, the field is deployed only at full efficiency; lastAmt is set to the same
		// amount so a later undeploy subtracts matching vectors.
		if (fireMode != FIRE_MODE.OFF && vis && eff >= 1)
		{
			lastAmt = GetRoundedEfficiency();
			DeployField(emitter.gameSpaceX, emitter.gameSpaceY, GetRoundedEfficiency(), transform.rotation, true);
		}
	}

	public TagCompound WriteData()
	{
		// Only fire mode and rotation are saved; position comes from the emitter.
		return new TagCompound
		{
			{ "FM", new TagInt((int)fireMode) },
			{ "r", new TagQuaternion(transform.rotation) }
		};
	}

	#endregion
}
