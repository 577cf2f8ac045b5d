/*
 * A ship module that holds a stored charge (ammo) whose capacity is recomputed on every GameUpdate
 * call. Capacity starts at 10, rises by 5 while the command module reports an amp gem installed,
 * and drops to 0 while the command module's stunnedCount is positive. The stored amount is then
 * clamped to that capacity, and the indicator's x/y scale is set to the filled fraction. Init
 * fills in footprint, capacity and cost before calling base.Init, and serialization defers
 * entirely to the base class.
 */
using UnityEngine;

public class ShieldModule : Module
{
    private const int AMP_STORE_BONUS = 5;

    public GameObject indicator;
    public enum FIRE_MODE
    {
        ON,
        AUTO,
        OFF
    }


    public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.SHIELD);
    public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.SHIELD);

    /// <summary>
    /// Base capacity; GameUpdate rebuilds MAX_AMMO from this value on each call, so the amp bonus
    /// is never added twice.
    /// </summary>
    private static int MAXAMMO = 10;

    public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY)
    {
        footprintWidth = WIDTH;
        footprintHeight = HEIGHT;
        MAX_AMMO = MAXAMMO;
        BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.SHIELD];

        base.Init(shipPlan, anchorCellX, anchorCellY);
    }

    public override void GameUpdate()
    {
        base.GameUpdate();

        // A dead module returns here and keeps its last MAX_AMMO and indicator scale.
        if (dead)
        {
            return;
        }

        // Determine maximum module capacity
        if (commandModule.IsAmpGemInstalled())
        {
            MAX_AMMO = MAXAMMO + AMP_STORE_BONUS;
        }
        else
        {
            MAX_AMMO = MAXAMMO;
        }

        // Set capacity to zero if commandModule is Stunned
        if (commandModule.stunnedCount > 0)
        {
            // Checked after the amp test, so a stun overrides the bonus.
            MAX_AMMO = 0;
        }

        // Clamp ammo at or below MAX_AMMO (e.g. becasue amp was removed)
        if (ammo > MAX_AMMO)
        {
            // Example: with 15 stored and the amp removed, the cap becomes 10 and ammo drops to
            // 10; while stunned it drops to 0.
            ammo = MAX_AMMO;
        }

        // Update charge available indicator.
        float max_ammo = ((MAX_AMMO <= 0) ? 1f : MAX_AMMO);
        float amount = (float)ammo / max_ammo;
        indicator.transform.localScale = new Vector3(amount, amount, 1f);
    }

    public override string GetDataName()
    {
        return ShipPlan.ModuleType.SHIELD.ToString();
    }

    public override void ReadData(NBT.Tags.Tag tag)
    {
        base.ReadData(tag);
    }

    public override NBT.Tags.TagCompound WriteData()
    {
        NBT.Tags.TagCompound dict = base.WriteData();
        return dict;
    }
}
