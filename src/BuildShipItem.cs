/*
 * Loads a ship definition into the inherited container, either from a file or from raw bytes,
 * using the base class's LoadShip overloads. When the file is missing, empty or fails to load, it
 * falls back to a default ship type.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class BuildShipItem : BuildShipContainer {
	byte[] data;
	FileInfo file;
	
	public void Init(FileInfo file) {
		// Comparison is by FileInfo reference, so passing the same object again skips reloading,
		// while a new FileInfo for the same path reloads.
		if(this.file == file) return;
		
		this.file = file;
		
		bool gold = false;
		
		string p = file.FullName;
		if(File.Exists(p)) {
			FileInfo f = new FileInfo(p);
			if(f.Length > 0) {
				gold = LoadShip();
			}
		}
		
		if(!gold) {
			CreateDefaultShip();
		}
	}
	
	public void Init(byte[] data) {
		this.data = data;
		LoadShip();
	}
	
	private void CreateDefaultShip() {
		shipType = "Ship99";
	}
	
	public bool FileExists() {
		return File.Exists(file.FullName);
	}
	
	public void SaveShip() {
		if(file != null) {
			SaveShip(file.FullName);
		}
	}
	
	/// <summary>
	/// A set file takes precedence over bytes given to Init(byte[]).
	/// </summary>
	public bool LoadShip() {
		if(file != null) {
			return LoadShip(file.FullName);
		} else {
			return LoadShip(data);
		}
	}
}
