using UnityEngine;

/// <summary>
/// An owner of CRPL cores: the core reads its host's id and moves it through this, without
/// depending on UnitManager.
/// </summary>
public interface ICoreHolder
{
    Transform transform { get; }
    int UID { get; }
    // World coordinates; CRPL SETCURRENTCOORDS writes them.
    float coordX { get; set; }
    float coordY { get; set; }
}
