/// <summary>
/// The techs a mission can make available, in the order of GameSpace.techAvailable, the tech
/// canvas buttons and CRPL's GetTechAvailability numbers.
/// </summary>
public enum TechType {
	MINE_PRODUCTION_INCREASE,
	LAND_PRODUCTION_INCREASE,
	MOVE_BUILD_UPGRADE,
	ENERGY_RANGE_INCREASE,
	BENIGN_EMERGENT,
	MINE_CANNONS,
	OMNI_CANNONS,
	DEFENSIVE_STRUC,
	MINE_DISCHARGERS,
	EMITTER_CONTROL,
	OMNI_BATTERIES,
	ROCK_BURNER
}
