/*
 * UnitManager subclass that adds nothing beyond a parameterless constructor.
 */
using UnityEngine;

public class BaseUnit : UnitManager
{
	public BaseUnit()
	{}
}
