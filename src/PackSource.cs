/*
 * Represents an energy-supplying object (a mine, port module, energy pod or unit) in the pack
 * network. It adds itself to GameSpace.packSources when constructed and removes itself in
 * DestroyModule. HookUp brings the PackPath links in line with the receivers now in range: it
 * destroys links whose receiver dropped out and creates the missing ones. HookupGhosts does the
 * same for ShipGhostPath links to ship ghost displays. Range checks compare squared distances
 * against CONNECT_DISTANCE or the longer port range. DispatchPack asks Pack for a construction
 * pack along a path and charges energy according to the owner type.
 */
using UnityEngine;
using System.Collections.Generic;

public class PackSource : IPackSource {

	string name;
	public object owner;
	/// <summary>
	/// Resolved from the owner in the constructor and left null for owner types not checked there.
	/// </summary>
	GameObject gameObject;

	/// <summary>
	/// Range for ordinary links, 40 grid cells; checks compare squared distances against its
	/// square.
	/// </summary>
	public float CONNECT_DISTANCE = GameSpace.GRID_SIZE * 40;

	/// <summary>
	/// Longer range, 50 grid cells, used instead of CONNECT_DISTANCE for port-module sources.
	/// </summary>
	public float PORT_CONNECT_DISTANCE = GameSpace.GRID_SIZE * 50;

	/// <summary>
	/// When false, HookUp treats the reachable set as empty and so tears down every existing
	/// PackPath.
	/// </summary>
	public bool connectable = true;

	/// <summary>
	/// Outgoing links to receivers, kept in step by AddPath and RemovePath; GetPathTo searches it
	/// linearly.
	/// </summary>
	List<PackPath> paths = new List<PackPath> ();

	List<ShipGhostPath> shipGhostPaths = new List<ShipGhostPath>();

	// maps atual sources to the distance from this pack source
	public Dictionary<PackSource, float> actualSources = new Dictionary<PackSource, float>();

	/// <summary>
	/// The type checks below are not exclusive, so for an owner matching more than one type the
	/// last match sets gameObject. Registration happens here, so every instance stays listed in
	/// packSources until DestroyModule.
	/// </summary>
	public PackSource (object owner) {
		this.owner = owner;

		if(owner is LandEnergyMine) {
			gameObject = (owner as LandEnergyMine).gameObject;
		}
		if(owner is EnergyMine) {
			gameObject = (owner as EnergyMine).gameObject;
		}
		if(owner is PortModule) {
			gameObject = (owner as PortModule).gameObject;
		}
		if(owner is EnergyPod) {
			gameObject = (owner as EnergyPod).gameObject;
		}
		if(owner is UnitManager) {
			gameObject = (owner as UnitManager).gameObject;
		}

		GameSpace.instance.packSources.Add (this);
	}

	/// <summary>
	/// Returns -1 when the owner is neither a UnitManager nor a Module.
	/// </summary>
	public int GetUID()
	{
		if (owner is UnitManager) {
			return (owner as UnitManager).UID;
		} else if (owner is Module) {
			return (owner as Module).UID;
		}
		return -1;
	}

	public GameObject GetGameObject() {
		return gameObject;
	}

	public bool OwnerIsUnitManager() {
		return (owner is UnitManager);
	}

	public List<PackPath> GetPaths() {
		return paths;
	}

	public void ShowPaths() {
		foreach(PackPath pp in paths) {
			pp.ShowPath ();
		}
	}

	/// <summary>
	/// Linear scan over the stored distances; returns float.MaxValue when actualSources is empty.
	/// </summary>
	public float DistanceToNearestActualSource() {
		float result = float.MaxValue;
		foreach (KeyValuePair<PackSource, float> kvp in actualSources) {
			if(kvp.Value < result) {
				result = kvp.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// Mines report the shared pool of their side. Enemy mines see enemyEnergy, and friendly ones
	/// see energy plus landEnergyPodEnergy plus harvesterEnergy, e.g. 2 + 3 + 0.5 = 5.5. Owners of
	/// any other type report 0.
	/// </summary>
	public float AvailableEnergy() {
		if(owner is LandEnergyMine) {
			if((owner as LandEnergyMine).enemy) {
				return GameSpace.instance.enemyEnergy;
			} else {
				return GameSpace.instance.energy + GameSpace.instance.landEnergyPodEnergy + GameSpace.instance.harvesterEnergy;
			}
		}
		if(owner is EnergyMine) {
			if((owner as EnergyMine).enemy) {
				return GameSpace.instance.enemyEnergy;
			} else {
				return GameSpace.instance.energy + GameSpace.instance.landEnergyPodEnergy + GameSpace.instance.harvesterEnergy;
			}
		}
		if(owner is PortModule) {
			return (owner as PortModule).GetEnergyOnShip();
		}
		if(owner is UnitManager) {
			return (owner as UnitManager).energyStore;
		}
		return 0;
	}

	/// <summary>
	/// First destroys links whose end is no longer reachable, then connects to reachable receivers
	/// that lack a link, so repeated calls do not duplicate paths.
	/// </summary>
	public void HookUp() {

		List<IPackReceiver> possiblePaths;
		if(connectable) {
			possiblePaths = GetPossiblePaths(gameObject.name, owner, gameObject.transform.position.x, gameObject.transform.position.y);
		} else {
			possiblePaths = new List<IPackReceiver>();
		}

		// Iterates over a copy so the loop stays valid if destroying a path removes it from paths.
		PackPath[] tmpArray = new PackPath[paths.Count];
		paths.CopyTo(tmpArray);

		foreach(PackPath packPath in tmpArray) {
			if(!possiblePaths.Contains(packPath.endUnit)) {

				packPath.DestroyPath();
			}
		}

		foreach(IPackReceiver i in possiblePaths) {
			if(GetPathTo(i) == null) {
				// Skips a receiver that is this very object, so a source never links to itself.
				if(((object)i) != ((object)this)) {
					ConnectToPackReceiver(i);
				}
			}
		}
	}
	
	bool PackReceiverContains(List<IPackReceiver> possiblePaths, ShipGhostDisplay sgd) {
		foreach(IPacketReceiver ipr in possiblePaths) {
			if(ipr is CommandModulePackReceiver) {
				ShipGhostDisplay dummy = (ipr as CommandModulePackReceiver).commandModule.shipGhost;
				if(sgd == dummy) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Collects ship ghosts within range. A port module uses the longer port range and skips its
	/// own ship's ghost. A non-positive range yields an empty set.
	/// </summary>
	HashSet<ShipGhostDisplay> GetGhosts() {
		HashSet<ShipGhostDisplay> tmpSGD = GameSpace.instance.shipGhosts;
		HashSet<ShipGhostDisplay> result = new HashSet<ShipGhostDisplay> ();
		float dst;
		if(owner is PortModule) {
			dst = PORT_CONNECT_DISTANCE;
		} else {
			dst = CONNECT_DISTANCE;
		}
		if(dst > 0) {
			float startX = gameObject.transform.position.x;
			float startY = gameObject.transform.position.y;
			foreach(ShipGhostDisplay sgd in tmpSGD) {
				if(owner is PortModule) {
					if((owner as PortModule).commandModule.shipGhost == sgd) {
						continue;
					}
				}
				Vector3 o = sgd.GetPosition();
				float x = o.x - startX;
				float y = o.y - startY;
				float dist = x*x + y*y;
				// Squared comparison avoids a square root: with dst 10, a ghost at offset (6, 8)
				// has dist 100 and is included, while one at (6, 9) gives 117 and is not.
				if(dist <= dst*dst) {
					result.Add(sgd);
				}
			}
		}
		return result;
	}

	public ShipGhostPath GetShipGhostPathTo(ShipGhostDisplay sgd) {
		foreach(ShipGhostPath pp in shipGhostPaths) {
			if(pp.endUnit == sgd) {
				return pp;
			}
		}
		return null;
	}

	/// <summary>
	/// Spawns a path from the prefab and registers it on both ends; ShipGhostPath.DestroyPath later
	/// removes it from both.
	/// </summary>
	void ConnectToShipGhostDisplay(ShipGhostDisplay sgd) {
		if(sgd == null) {
			Debug.Log("Trying to connect to a null Ship Ghost");
			return;
		}
		GameObject pb_obj = (GameObject)GameObject.Instantiate(GameSpace.instance.shipGhostPathPrefab);
		pb_obj.name = "ShipGhostPackPath";
		
		ShipGhostPath ps = (ShipGhostPath)pb_obj.GetComponent(typeof(ShipGhostPath));
		ps.startUnit = this;
		ps.endUnit = sgd;

		AddShipGhostPath(ps);
		sgd.AddShipGhostPath(ps);
	}

	public void HookupGhosts() {
		HashSet<ShipGhostDisplay> tmpSGD = GetGhosts();

		// The copy is needed because ShipGhostPath.DestroyPath calls RemoveShipGhostPath on this
		// source while the loop runs.
		ShipGhostPath[] tmpArray = new ShipGhostPath[shipGhostPaths.Count];
		shipGhostPaths.CopyTo(tmpArray);

		foreach(ShipGhostPath shipGhostPath in tmpArray) {
			if(!tmpSGD.Contains(shipGhostPath.endUnit)) {
				shipGhostPath.DestroyPath();
			}
		}
		
		foreach(ShipGhostDisplay i in tmpSGD) {
			if(GetShipGhostPathTo(i) == null) {
				ConnectToShipGhostDisplay(i);
			}
		}
	}

	/// <summary>
	/// Defaults to friendly when the owner is neither a UnitManager nor a Module.
	/// </summary>
	public bool IsEnemy() {
		bool enemy = false;
		if(owner is UnitManager) {
			enemy = (owner as UnitManager).enemy;
		} else if(owner is Module) {
			enemy = (owner as Module).enemy;
		}
		return enemy;
	}

	/// <summary>
	/// Scans every registered receiver and skips the owner's own receiver and those of the other
	/// side. It keeps only living, connectable receivers that CheckPath accepts.
	/// </summary>
	List<IPackReceiver> GetPossiblePaths(string source, object optionalSourceObject, float sourceX, float sourceY) {
		List<IPackReceiver> result = new List<IPackReceiver> ();

		bool enemy = IsEnemy ();
		foreach(IPackReceiver packReceiver in GameSpace.instance.packReceivers) {
			if(packReceiver.GetOwner() == owner) {
				continue;
			}

			// no paths between friendlies and enemies
			if(packReceiver.IsEnemy() != enemy) {
				continue;
			}
			
			bool connect = false;
			if(packReceiver != null) {
				if(!packReceiver.IsDead() && packReceiver.CanConnect()) {
					connect = CheckPath(source, optionalSourceObject, sourceX, sourceY, packReceiver);
				}
			}
			// add connection from start to end
			if(connect) {
				result.Add(packReceiver);
			}
		}
		return result;
	}

	public PackPath GetPathTo(IPackReceiver pr) {
		foreach(PackPath pp in paths) {
			if(pp.endUnit == pr) {
				return pp;
			}
		}
		return null;
	}

	void ConnectToPackReceiver(IPackReceiver pr) {
		if(pr == null) {
			Debug.Log("Trying to connect to a null pack receiver");
			return;
		}
		GameObject pb_obj = (GameObject)GameObject.Instantiate(GameSpace.instance.packPathPrefab);
		pb_obj.name = "PackPath";

		PackPath ps = (PackPath)pb_obj.GetComponent(typeof(PackPath));
		ps.startUnit = this;
		ps.endUnit = pr;

		AddPath(ps);
		pr.AddPath(ps);
	}
	
	/// <summary>
	/// A PhalanxGun receiver only links to its own owner. A source whose game object is named
	/// exactly PortModule never feeds cargo drones or its own ship's command module, and it uses
	/// PORT_CONNECT_DISTANCE. Other sources use 40 grid cells for cargo drones and CONNECT_DISTANCE
	/// otherwise. A zero range rejects every target.
	/// </summary>
	bool CheckPath(string source, object optionalSourceObject, float sourceX, float sourceY, IPackReceiver target)
	{
		if(optionalSourceObject != null) {
			if(target is UnitPackReceiver) {
				if((target as UnitPackReceiver).unit is PhalanxGun) {
					if(((target as UnitPackReceiver).unit as PhalanxGun).owner != optionalSourceObject) {
						return false;
					}
				}
			}
		}
		float dst;
		
		if(source == "PortModule") {
			if(target is UnitPackReceiver) {
				if((target as UnitPackReceiver).unit is CargoDrone) {
					return false;
				}
			}
			if(optionalSourceObject != null) {
				if(optionalSourceObject is PortModule) {
					if(target is CommandModulePackReceiver) {			// a ship cannot renew itself, so ignore this case
						CommandModule cm = (target as CommandModulePackReceiver).commandModule;
						if(cm == (optionalSourceObject as PortModule).commandModule) {
							return false;
						}
					}
				}
			}
			dst = PORT_CONNECT_DISTANCE;
		} else {
			if(target is UnitPackReceiver) {
				if((target as UnitPackReceiver).unit is CargoDrone) {
					// Cargo drones use a fixed 40-cell range that does not follow changes to
					// CONNECT_DISTANCE.
					dst = 40 * GameSpace.GRID_SIZE;
				} else {
					dst = CONNECT_DISTANCE;
				}
			} else {
				dst = CONNECT_DISTANCE;
			}
		}
		if(dst == 0) {
			return false;
		}
		
		Vector3 tp = target.GetPosition();
		float x = tp.x - sourceX;
		float y = tp.y - sourceY;
		float dist = x*x + y*y;
		return dist <= dst*dst;
	}
	
	public void AddPath(PackPath pp) {
		paths.Add(pp);
	}

	public void RemovePath(PackPath pp) {
		paths.Remove(pp);
	}

	public void AddShipGhostPath(ShipGhostPath pp) {
		shipGhostPaths.Add(pp);
	}
	
	public void RemoveShipGhostPath(ShipGhostPath pp) {
		shipGhostPaths.Remove(pp);
	}

	public void DispatchPack(IPackReceiver r, PackPath path) {
		// Energy is charged only when Pack.GetPack returns a pack.
		Pack p = Pack.GetPack(Pack.PACKET_TYPE.CONSTRUCTION, this, r, path);
		if(p != null) {
			if(owner is LandEnergyMine || owner is EnergyMine) {
				if((owner as UnitManager).enemy) {
					// Enemy energy drops by one, or is set to zero when less than one remains.
					if(GameSpace.instance.enemyEnergy >= 1) {
						GameSpace.instance.enemyEnergy--;
					} else {
						GameSpace.instance.enemyEnergy = 0;
					}
				} else {
					// Friendly mines draw from energy first, then harvesterEnergy, then
					// landEnergyPodEnergy.
					if(GameSpace.instance.energy >= 1) {
						GameSpace.instance.energy--;
					} else if(GameSpace.instance.harvesterEnergy >= 1) {
						GameSpace.instance.harvesterEnergy--;
					} else {
						// The pod pool pays the part of one unit the other two cannot cover. For
						// example, energy 0.4, harvester 0.3 and pod 5 leave pod at 4.7, clamped
						// at 0, and the other two are zeroed.
						GameSpace.instance.landEnergyPodEnergy -=
							1 - GameSpace.instance.energy - GameSpace.instance.harvesterEnergy;
						if(GameSpace.instance.landEnergyPodEnergy < 0) {
							GameSpace.instance.landEnergyPodEnergy = 0;
						}
						GameSpace.instance.energy = 0;
						GameSpace.instance.harvesterEnergy = 0;
					}
				}
			} else if(owner is PortModule) {
				(owner as PortModule).UseEnergyOnShip();
			} else if(owner is UnitManager) {
				(owner as UnitManager).energyStore--;
			}
		}
	}

	public Vector3 GetPosition() {
		return gameObject.transform.position;
	}

	/// <summary>
	/// Copies each list first because destroying a path can remove it from the list being iterated.
	/// </summary>
	public void RemoveAllPaths() {
		if(paths.Count > 0) {
			PackPath[] tmpArray = new PackPath[paths.Count];
			paths.CopyTo(tmpArray);

			foreach(PackPath packPath in tmpArray) {
				packPath.DestroyPath();
			}
		}
		if(shipGhostPaths.Count > 0) {
			ShipGhostPath[] tmpArray = new ShipGhostPath[shipGhostPaths.Count];
			shipGhostPaths.CopyTo(tmpArray);
			
			foreach(ShipGhostPath shipGhostPath in tmpArray) {
				shipGhostPath.DestroyPath();
			}
		}
	}

	/// <summary>
	/// Deregisters first so lookups through packSources no longer reach this source, then destroys
	/// all its links.
	/// </summary>
	public void DestroyModule()
	{
		GameSpace.instance.packSources.Remove(this);
		RemoveAllPaths();
	}
}
