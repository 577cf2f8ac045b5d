using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
#if !NETFX_CORE
using Debug = UnityEngine.Debug;
#endif

public class Totem : UnitManager {
    #region Attributes

    public bool isCharged {
        get {
            return energyStore >= MAX_ENERGY - allowedEnergyDeficit;
        }
    }

    public GameObject arm1;
    public GameObject arm2;
    public GameObject firingCover;
    public GameObject beamLinePrefab;
    public GameObject damageEffectPrefab;

    private tk2dSprite sprite;
    private Text chargedText;

    [NonSerialized] public bool deactivated;

    private const float allowedEnergyDeficit = 9;
    private const int maxEnergy = 100;

    private AudioObject firingSound;

    private bool hasFired;
    private bool _firing;
    private float lastEnergyStore = -1;
    public bool firing {
        get { return _firing; }
        set {
            _firing = value;
            if (firing) {
                energyStore = 0;
                hasFired = true;
                firingCover.SetActive(true);
            } else {
                firingCover.SetActive(false);
            }
        }
    }

    #endregion

    #region Methods
    public override void Awake() {
        base.BUILD_COST = 20;
        base.Awake();
        GameSpace.instance.totems.Add(this);
        sprite = GetComponent<tk2dSprite>();

        chargedText = GameObject.Instantiate<Text>(GameSpace.instance.inGameTextPrefab);
        chargedText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);
        chargedText.text = string.Empty;
        chargedText.color = Color.white;
        packReceiver = new UnitPackReceiver(this);
        MAX_ENERGY = maxEnergy;
    }

    public override void Start() {
        base.Start();
        UpdateChargedText();
    }

    public override void Update() {
        base.Update();
        if (chargedText != null) {
            chargedText.rectTransform.localPosition = transform.position + new Vector3(0, 15, 0);
        }

        if (energyStore != lastEnergyStore) {
            lastEnergyStore = energyStore;
            UpdateChargedText();
        }
        HandleSound();
    }

    private void HandleSound() {
        if (!GameSpace.instance.paused && firing && !dead) {
            if (firingSound == null) {
                firingSound = AudioController.Play("TotemFiring");
                if (firingSound != null && GameSpace.instance.totemFiringStartTime >= 0) {
                    firingSound.pitch = 1 + ((GameSpace.instance.updateCount - GameSpace.instance.totemFiringStartTime) / 120f);
                }
            }
        } else if (firingSound != null) {
            firingSound.Stop();
            firingSound = null;
        }
    }

    public override void GameUpdate() {
        base.GameUpdate();
        if (dead) return;
        particlesDamage = !isBuilding;
        mireDamage = !isBuilding;

        if (!deactivated && unitEnabled && !isBuilding && !firing && !hasFired) {
            if (packReceiver != null) {
                packReceiver.RequestPack();
            }
        }

        if (isCharged || firing) {
            arm1.transform.Rotate(0, 0, 5);
            arm2.transform.Rotate(0, 0, -4);
        }
        if (hasFired) {
            energyStore = 0;
        }
        if (firing) {
            firingCover.transform.Rotate(0, 0, -10);
        }

        RefreshBeams();
    }

    private void UpdateChargedText() {
        if (energyStore > 0) {
            if (!chargedText.gameObject.activeSelf) {
                chargedText.gameObject.SetActive(true);
            }
            chargedText.text = (Mathf.RoundToInt(.01f + energyStore / (MAX_ENERGY - allowedEnergyDeficit) * 100)) + "%";
        } else {
            if (chargedText.gameObject.activeSelf) {
                chargedText.gameObject.SetActive(false);
            }
        }
    }

    public override bool Damage(float amt) {
        // totems drain their stored energy first, then unbuild
        if (energyStore > 0) {
            energyStore -= energyStore > amt ? amt : energyStore;
        } else {
            builtAmt = 0;
            isBuilding = true;
            healthBar.SetValue(builtAmt, BUILD_COST);
            healthBar.gameObject.SetActive(true);
        }
        // totems can't actually take damage
        return false;
    }

	private List<TotemBeamLineManager> beamLines = new List<TotemBeamLineManager>();

    float BEAM_WIDTH = 4f;

	private void RefreshBeams() {
        if (firing) {
            int beamI = 0;
            // Beam the goal units first.
            foreach (UnitManager u in GameSpace.instance.goalEnemies) {

                if (!u.dead && u.enemy) {
					TotemBeamLineManager beamLine;
					if (beamI < beamLines.Count) {
						beamLine = beamLines[beamI];
					} else {
						beamLine = GameObject.Instantiate(beamLinePrefab).GetComponent<TotemBeamLineManager>();
						beamLines.Add(beamLine);
					}
					beamLine.SetPositions(transform.position, u.transform.position, BEAM_WIDTH);
					u.showTotemDamage = true;
					beamI++;
                }
            }

			// Then the emitters.
			foreach (EnergyMine u in GameSpace.instance.energyMines) {
				if (!u.dead && u.enemy) {
					TotemBeamLineManager beamLine;
					if (beamI < beamLines.Count) {
						beamLine = beamLines[beamI];
					} else {
						beamLine = GameObject.Instantiate(beamLinePrefab).GetComponent<TotemBeamLineManager>();
						beamLines.Add(beamLine);
					}
					beamLine.SetPositions(transform.position, u.transform.position, BEAM_WIDTH);
					u.showTotemDamage = true;
					beamI++;
				}
			}

			// Then the enemy command modules.
			foreach (CommandModule u in GameSpace.instance.commandModules) {
				if (!u.dead && u.enemy) {
					TotemBeamLineManager beamLine;
					if (beamI < beamLines.Count) {
						beamLine = beamLines[beamI];
					} else {
						beamLine = GameObject.Instantiate(beamLinePrefab).GetComponent<TotemBeamLineManager>();
						beamLines.Add(beamLine);
					}
					beamLine.SetPositions(transform.position, u.transform.position, BEAM_WIDTH);
					u.showTotemDamage = true;
					beamI++;
				}
			}

            while (beamI < beamLines.Count) {
                GameObject.Destroy(beamLines[beamLines.Count - 1].gameObject);
                beamLines.RemoveAt(beamLines.Count - 1);
            }
        } else if (beamLines.Count > 0) {
			foreach (TotemBeamLineManager beamLine in beamLines) {
				GameObject.Destroy(beamLine.gameObject);
			}
			beamLines.Clear();
		}
    }

    public override void DestroyUnit(bool editMode = false) {
        base.DestroyUnit(editMode);
        GameSpace.instance.totems.Remove(this);
        if (chargedText != null) {
            GameObject.Destroy(chargedText.gameObject);
        }
    }

    public override UnitManager CreateClonedUnit(int cellX, int cellY) {
        return GameSpace.instance.gameControls.CreateTotem(cellX, cellY);
    }

    public override void CloneUnitSettings(UnitManager um) {
        base.CloneUnitSettings(um);
        Totem t = um as Totem;
        t.firing = firing;
        t.hasFired = hasFired;
    }

    public override string GetDataName() {
        return "Totem";
    }

    public override void ReadData(NBT.Tags.Tag tag) {
        base.ReadData(tag);
        firing = ((byte) tag["To_f"]) == 0 ? false : true;
        hasFired = ((byte) tag["To_hf"]) == 0 ? false : true;
    }

    public override NBT.Tags.TagCompound WriteData() {
        NBT.Tags.TagCompound tag = base.WriteData();
        tag["To_f"] = new NBT.Tags.TagByte(firing ? (byte) 1 : (byte) 0);
        tag["To_hf"] = new NBT.Tags.TagByte(hasFired ? (byte) 1 : (byte) 0);
        return tag;
    }
    #endregion
}
