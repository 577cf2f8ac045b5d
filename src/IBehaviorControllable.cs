using UnityEngine;

/// <summary>
/// The surface ShipBehaviors steers a ship-like unit through.
/// </summary>
public interface IBehaviorControllable
{
    Transform GetAITransform();
    Vector3 GetAIOffsetPosition();
    int GetAIGameSpaceX();
    int GetAIGameSpaceY();
    bool GetAIEnemy();
    bool GetAIBeenAttacked();
    bool GetAIBuildComplete();
    float GetAIHealth();
    float GetAIMaxHealth();
    Vector2 GetAIHomeCell();
    void AIRotateTo(int gsx, int gsy);
    // True once the unit has arrived.
    bool MoveToDestination(int gsx, int gsy, bool smart);
}
