/*
 * Shows the phasic count, shows a title and description on hover, and returns upgrade purchases.
 * ReturnPurchase returns one level of an upgrade. It then recursively returns one level of each
 * upgrade whose dependency is that upgrade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TechCanvasOld : MonoBehaviour {
    public Text availablePhasic;
    // -- Description panel
    public GameObject descriptionPanel;
    public Text descriptionTitle;
    public Text description;

    private int lastPhasic = -1;

    public void OnEnable()
    {
        Refresh();
    }

    public void Update()
    {
        Refresh();
    }

// Privates
    private void Refresh()
    {
        // Comparing with the cached value skips the text update on frames where phasic is
        // unchanged. The initial -1 forces the first update.
        if (GameSpace.instance.phasic != lastPhasic) {
            lastPhasic = GameSpace.instance.phasic;
            availablePhasic.text = lastPhasic.ToString();
        }
    }

// COMMON
// -- Description Panel (COMMON)
    /*
     * Set the description panel text on mouse over of our buttons.
     */
    public void SetDescription(string titleText, string descriptionText) {
        // A null or empty title hides the panel, but an empty title still overwrites both texts.
        descriptionPanel.SetActive(!(titleText == null || titleText == String.Empty));   // If no title text set description panel inactive
        if (titleText != null) {
            descriptionTitle.text = titleText;
            description.text = descriptionText;
        }
    }
    
// Toggle event handler: 	 Return one dependency purchase
    public void ReturnPurchase(int upgradeType)
    {
        int upgradeLevel = GameSpace.instance.upgradeManager.GetLevel(upgradeType);

        // Recursion stops at upgrades with level 0, so only purchased dependents are returned.
        if (upgradeLevel > 0)
        {
            GameSpace.instance.upgradeManager.ReturnPurchase(upgradeType);

            List<int> dependents = GetDependents(upgradeType);
            foreach (int dependent in dependents)
            {
                ReturnPurchase(dependent);
		    }
        }
    }

// COMMON
    public List<int> GetDependents(int upgradeType)
    {
        List<int> dependents = new List<int>();

        // Scans every index below UpgradeType.LAST. If upgrades 2 and 5 depend on upgradeType, the
        // result is 2 and 5 in that order.
        for (int i = 0; i < (int)UpgradeType.LAST; ++i)
        {
		    if (GameSpace.instance.upgradeManager.GetDependency(i) == upgradeType)
		    {
                dependents.Add(i);
		    }
        }
        return dependents;
    }
}
