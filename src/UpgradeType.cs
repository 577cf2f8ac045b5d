/// <summary>
/// Upgrade ids as UpgradeManager indexes them; LAST is the count.
/// </summary>
public enum UpgradeType {
	MINE_PRODUCTION,	// 0: energy mine production
	LAND_PRODUCTION,	// 1: HQ and land production bonus
	ENERGY_RANGE,		// 2: energy mine range
	MINE_CANNONS,		// 3: phalanx gun on mines
	OMNI_CANNONS,		// 4: omni cannons and fire-at options
	DEFENSIVE_STRUC,	// 5: defensive structure ring around mines
	MINE_DISCHARGERS,	// 6: discharge (stun) gun on mines
	BENIGN_EMERGENT,	// 7: emergent controls
	EMITTER_CONTROL,	// 8: emitter controls
	OMNI_BATTERIES,		// 9: omni power induction
	MOVE_BUILD,			// 10: build, move and nano speed
	TERRAFORM,			// 11: terraforming
	TRANSMUTE,			// 12: omni transmute
	LAST
}
