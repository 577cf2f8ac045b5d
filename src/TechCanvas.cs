/*
 * Keeps the tech screen current. Every frame while the canvas is active, it refreshes the amp gem
 * count and locks each tech button whose entry in GameSpace.instance.techAvailable is false.
 * ShowHelp activates the help panel that matches a TechType value.
 */
using UnityEngine;
using UnityEngine.UI;

public class TechCanvas : MonoBehaviour {
    public Text availableTechGems;
    public AmpGemCountManager ampGemCountManager;
    /// <summary>
    /// Element i is locked from techAvailable[i], so techAvailable needs at least as many entries
    /// as this array.
    /// </summary>
    public TechItem2[] techItems;   // Holds each tech button in order (0.. NUM_TECHS)
    // Tech helpers
    public GameObject helpMineProductionIncrease;
    public GameObject helpLandProductionIncrease;
    public GameObject helpEnergyRangeIncrease;
    public GameObject helpOmniReactors;
    public GameObject helpMoveBuildSpeedIncrease;
    public GameObject helpMineDischargers;
    public GameObject helpDefensiveStruc;
    public GameObject helpRockBurner;
    public GameObject helpMineCannons;
    public GameObject helpOmniCannons;
    public GameObject helpEmitterControl;
    public GameObject helpBenignEmergent;
    private int lastAmpGems = -1;

    public void OnEnable()
    {
        Refresh();
    }

    public void Update()
    {
        // Refreshing every frame picks up tech unlocks and gem changes without needing an event.
        Refresh();
    }

// Privates
    private void Refresh()
    {
        // The gem count manager does its own update; this canvas only triggers it.
        ampGemCountManager.Refresh();
// Set the Locked State of the tech buttons based on available techs
        for(int i = 0; i < techItems.Length; ++i) {
            // Locking is the inverse of availability, so a true entry in techAvailable unlocks
            // button i.
            techItems[i].locked = !GameSpace.instance.techAvailable[i];
        }
    }

// Event handlers
    /*
     * Show the tech help 
     */
    public void ShowHelp(int tech)
    {
        // A value matching none of the listed TechType entries opens no help. This method only
        // activates panels and never hides one.
        if(tech == (int)TechType.MINE_PRODUCTION_INCREASE) {
            helpMineProductionIncrease.SetActive(true);
        }
        else if(tech == (int)TechType.LAND_PRODUCTION_INCREASE) {
            helpLandProductionIncrease.SetActive(true);
        }
        else if(tech == (int)TechType.MOVE_BUILD_UPGRADE) {
            helpMoveBuildSpeedIncrease.SetActive(true);
        }
        else if(tech == (int)TechType.ENERGY_RANGE_INCREASE) {
            helpEnergyRangeIncrease.SetActive(true);
        }
        else if(tech == (int)TechType.BENIGN_EMERGENT) {
            helpBenignEmergent.SetActive(true);
        }
        else if(tech == (int)TechType.MINE_CANNONS) {
            helpMineCannons.SetActive(true);
        }
        else if(tech == (int)TechType.OMNI_CANNONS) {
            helpOmniCannons.SetActive(true);
        }
        else if(tech == (int)TechType.DEFENSIVE_STRUC) {
            helpDefensiveStruc.SetActive(true);
        }
        else if(tech == (int)TechType.MINE_DISCHARGERS) {
            helpMineDischargers.SetActive(true);
        }
        else if(tech == (int)TechType.EMITTER_CONTROL) {
            helpEmitterControl.SetActive(true);
        }
        else if(tech == (int)TechType.OMNI_BATTERIES) {
            helpOmniReactors.SetActive(true);
        }
        else if(tech == (int)TechType.ROCK_BURNER) {
            helpRockBurner.SetActive(true);
        }
    }
}
