using System;
using System.Collections.Generic;
using System.IO;
using NBT.Tags;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Ship-specific data relating to layouts and icon
/// </summary>
public class BuildShipData {
	#region Variables

	public List<ShipPlan.ModulePlan> modulePlans;
	public IntPair commandModuleLoc;
	public int[,] hullPlan;
	public string shipName;
	public string shipType;
	public byte[] customTexture;
	public byte[] customBumpMapTexture;

	#endregion

	public BuildShipData() { }
	public BuildShipData(byte[] data) {
		LoadShip(data);
	}

	#region Mutators

	/// <summary>
	/// Each hull cell is drawn as a 12 by 12 pixel block before scaling.
	/// </summary>
	private static int iconCellSize = 12;

	/// <summary>
	/// Sets the build ship data to a certain, default ship
	/// </summary>
	public void DefaultData() {
		shipName = "DEFAULT";
		shipType = "Ship99";
		modulePlans = new List<ShipPlan.ModulePlan>();
		hullPlan = new int[,] {
				{ 1, 1, 1 },
				{ 1, 1, 1 },
				{ 1, 1, 1 },
		};
		commandModuleLoc = new IntPair(0, 0);
	}

	/// <summary>
	/// Generate a sprite (image) for this build ship data
	/// </summary>
	/// <returns></returns>
	/// <seealso cref="CreateIcon(int[,])"/>
	public Sprite CreateIcon() {
		return CreateIcon(hullPlan);
	}

	/// <summary>
	/// Generate a sprite (image) for hullPlan
	/// </summary>
	/// <param name="hullPlan">The ship's hull plan to draw an image for</param>
	/// <returns></returns>
	public static Sprite CreateIcon(int[,] hullPlan)
	{
		int textureWidth;
		int textureHeight;
		Texture2D iconTexture = CreateTexture(hullPlan, out textureWidth, out textureHeight);

		return Sprite.Create(iconTexture, new Rect(0, 0, textureWidth, textureHeight), new Vector2(0.5f, 0.5f));
	}

	public static Texture2D CreateTexture(int[,] hullPlan, out int textureWidth, out int textureHeight)
	{
		// E.g. a 5 by 3 hull gives a 60 by 36 picture, which is then scaled to 64 by 38.
		int pictureWidth = hullPlan.GetLength(0) * iconCellSize;
		int pictureHeight = hullPlan.GetLength(1) * iconCellSize;
		Texture2D pictureTexture = new Texture2D(pictureWidth, pictureHeight);
		pictureTexture.filterMode = FilterMode.Bilinear;
		pictureTexture.wrapMode = TextureWrapMode.Clamp;
		for (int y = 0; y < hullPlan.GetLength(1); y++) {
			for (int x = 0; x < hullPlan.GetLength(0); x++) {
				int hullPlanType = hullPlan[x, y];
				DrawHullCell(pictureTexture, x * iconCellSize, y * iconCellSize, hullPlanType);
			}
		}
		pictureTexture.Apply();
		int textureDrawWidth;
		int textureDrawHeight;
		// The longer side is scaled to 64 and the other keeps the aspect ratio, truncated.
		if (pictureWidth >= pictureHeight) {
			textureDrawWidth = 64;
			textureDrawHeight = (int) ((float) pictureHeight / pictureWidth * 64);
		} else {
			textureDrawWidth = (int) ((float) pictureWidth / pictureHeight * 64);
			textureDrawHeight = 64;
		}

		TextureScale.Bilinear(pictureTexture, textureDrawWidth, textureDrawHeight);

		textureWidth = textureDrawWidth;
		textureHeight = textureDrawHeight;

		return pictureTexture;
	}

	private static void DrawHullCell(Texture2D texture, int px, int py, int ht) {
		Color pixelColor;
		
		int cellSizeMinus1 = iconCellSize - 1;

		for (int y = 0; y < iconCellSize; y++) {
			for (int x = 0; x < iconCellSize; x++) {
				// Values 11 to 19 draw the same shapes as 1 to 9; 0 and anything else is
				// transparent.
				if (ht == 0) {
					pixelColor = Color.clear;
				} else if (ht == 1 || ht == 11) {
					// Square
					pixelColor = Color.white;
				} else if (ht == 2 || ht == 12) {
					// Right angle triangle, 90 degree angle towards
					// bottom left
					if (y <= cellSizeMinus1 - x) {
						pixelColor = Color.white;
					} else {
						pixelColor = Color.clear;
					}
				} else if (ht == 3 || ht == 13) {
					// Right angle triangle, 90 degree angle towards
					// top left
					if (y <= x) {
						pixelColor = Color.white;
					} else {
						pixelColor = Color.clear;
					}
				} else if (ht == 4 || ht == 14) {
					// Right angle triangle, 90 degree angle towards
					// bottom right
					if (y >= cellSizeMinus1 - x) {
						pixelColor = Color.white;
					} else {
						pixelColor = Color.clear;
					}
				} else if (ht == 5 || ht == 15) {
					// Right angle triangle, 90 degree angle towards
					// top right
					if (y >= x) {
						pixelColor = Color.white;
					} else {
						pixelColor = Color.clear;
					}
				} else if (ht == 6 || ht == 16) {
					// Values 6 to 9 draw triangles with one point at the cell centre, made by
					// joining two half-cell tests.
					if (y <= cellSizeMinus1 - x && y <= x) {
						pixelColor = Color.white;
					} else {
						pixelColor = Color.clear;
					}
				} else if (ht == 7 || ht == 17) {
					if (y <= x && y >= cellSizeMinus1 - x) {
						pixelColor = Color.white;
					} else {
						pixelColor = Color.clear;
					}
				} else if (ht == 8 || ht == 18) {
					if (y >= cellSizeMinus1 - x && y >= x) {
						pixelColor = Color.white;
					} else {
						pixelColor = Color.clear;
					}
				} else if (ht == 9 || ht == 19) {
					if (y >= x && y <= cellSizeMinus1 - x) {
						pixelColor = Color.white;
					} else {
						pixelColor = Color.clear;
					}
				} else {
					pixelColor = Color.clear;
				}

				texture.SetPixel(px + x, py + y, pixelColor);
			}
		}
	}

    #endregion

    #region Helper functions

    /// <summary>
    /// Get the number of non-empty cells of the hull plan,
    /// specific to the filter test of how many total cells
    /// this ship has
    /// </summary>
    /// <returns>The count of all filled cells</returns>
    /// <seealso cref="ShipFilter.totalCells"/>
    public int GetFilterHullCount() {
		// Counts every non-zero cell whatever its shape, so a triangle counts as a full cell.
		if (hullPlan == null) {
			return 0;
		}

		int count = 0;
		for (int y = 0; y < hullPlan.GetLength(1); y++) {
			for (int x = 0; x < hullPlan.GetLength(0); x++) {
				if (hullPlan[x, y] != 0) {
					count++;
				}
			}
		}

		return count;
	}

	/// <summary>
	/// Check if this <see cref="BuildShipData"/> instance
	/// has at least 1 of a certain module or more of the module
	/// </summary>
	/// <param name="mt">The module type we want to check for</param>
	/// <returns><c>True</c> if it has at least 1 of the module or more,
	/// <c>false</c> otherwise</returns>
	public bool HasFilterModuleType(ShipPlan.ModuleType mt) {
		if (modulePlans == null) {
			return false;
		}

		foreach (ShipPlan.ModulePlan mp in modulePlans) {
			if (mp.moduleType == mt) {
				return true;
			}
		}

		return false;
	}

    #endregion

	#region Save / Load

	/// <summary>
	/// Make a copy of this ship,
	/// almost like an Object.MemberwiseClone
	/// </summary>
	/// <returns></returns>
	public BuildShipData GetCopy() {
		BuildShipData bsd = new BuildShipData();
		
		return GetCopy(bsd);
	}

	/// <summary>
	/// Make a copy of this ship,
	/// almost like an Object.MemberwiseClone
	/// </summary>
	/// <param name="bsd">Existing BuildShipData to copy our
	/// properties into</param>
	/// <returns></returns>
	public BuildShipData GetCopy(BuildShipData bsd) {
		bsd.shipType = shipType;

		// The list is new but the ModulePlan entries are shared, and a null source list becomes
		// empty.
		bsd.modulePlans = new List<ShipPlan.ModulePlan>();
		if (modulePlans != null) {
			foreach (ShipPlan.ModulePlan modulePlan in modulePlans) {
				bsd.modulePlans.Add(modulePlan);
			}
		}
		
		// This throws if commandModuleLoc is null.
		bsd.commandModuleLoc = new IntPair(commandModuleLoc.x, commandModuleLoc.y);

		if (hullPlan != null) {
			bsd.hullPlan = new int[hullPlan.GetLength(0), hullPlan.GetLength(1)];
			Array.Copy(hullPlan, bsd.hullPlan, hullPlan.Length);
		} else {
			// A missing hull becomes an empty 0 by 0 grid rather than null.
			bsd.hullPlan = new int[0,0];
		}
		bsd.shipName = shipName;

		if (customTexture != null) {
			bsd.customTexture = new byte[customTexture.Length];
			customTexture.CopyTo(bsd.customTexture, 0);
		} else {
			bsd.customTexture = null;
		}
		if (customBumpMapTexture != null) {
			bsd.customBumpMapTexture = new byte[customBumpMapTexture.Length];
			customBumpMapTexture.CopyTo(bsd.customBumpMapTexture, 0);
        } else {
			bsd.customBumpMapTexture = null;
        }

		return bsd;
	}
	
	/// <summary>
	/// Save the ship using base64,
	/// primarily for networked multiplayer
	/// </summary>
	/// <returns>Base64 version of ship data</returns>
	public string SaveShipBase64() {
		byte[] data = SaveShip();

		return System.Convert.ToBase64String(data);

	}

	/// <summary>
	/// Load the ship using base64,
	/// primarily for networked multiplayer
	/// </summary>
	/// <param name="data">Base64 version of ship data</param>
	public bool LoadShipBase64(string data) {
		byte[] rawData = System.Convert.FromBase64String(data);

		return LoadShip(rawData);
	}

	/// <summary>
	/// Save the ship to file
	/// </summary>
	public void SaveShip(string fullName) {
		byte[] data = SaveShip();
		SaveGameManager.WriteData(data, fullName, false, false);
	}

	/// <summary>
	/// Save the ship
	/// </summary>
	/// <returns>The ship's raw data that can be saved or sent over the network</returns>
	public byte[] SaveShip() {
		NBT.Tags.TagCompound write = new NBT.Tags.TagCompound();
		WriteData(write);

		MemoryStream dataStream = new MemoryStream();

		//write magic header
		dataStream.WriteByte(10);
		TagString.WriteString(dataStream, "root");

		//write data
		write.writeTag(dataStream);

		byte[] data = dataStream.ToArray();
		dataStream.Close();

		return data;
	}

	/// <summary>
	/// Load the ship from file
	/// </summary>
	public bool LoadShip(string fullName) {
		try {
			FileInfo fi = new FileInfo(fullName);
			// An empty file is reported as a failed load without being read; any exception also
			// gives false.
			if (fi.Length > 0) {
				byte[] data = SaveGameManager.ReadData(fullName);
				return LoadShip(data);
			} else {
				return false;
			}
		} catch (Exception) {
			return false;
		}
	}

	/// <summary>
	/// Load the ship
	/// </summary>
	/// <param name="data">The byte array previously obtained from
	/// SaveShip() or across the network</param>
	public bool LoadShip(byte[] data) {
		// Any parse error gives false, but fields read before the error stay changed.
		try {
			MemoryStream dataStream = new MemoryStream(data);

			//read the magic header
			byte MagicHeader = (byte) dataStream.ReadByte();
			string HeaderName = TagString.ReadString(dataStream);

			var file = new TagCompound(dataStream);

			ReadData(file);
		} catch (Exception e) {
			Debug.Log("LoadShip: " + e.Message + "\n" + e.StackTrace);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Load the ship
	/// </summary>
	/// <param name="tag">The TagCompound representation of the ship</param>
	private void ReadData(Tag tag) {
		shipType = (string) tag["s"];

		if (((TagCompound) tag).Contains("hw")) {
			int width = (int) tag["hw"];
			int height = (int) tag["hh"];
			int[] hp = (int[]) tag["hp"];
			if (width < 0 || height < 0 || hp == null || (long) width * height != hp.Length) {
				throw new InvalidDataException("Hull plan size does not match its data");
			}
			hullPlan = new int[width, height];
			for (int i = 0; i < hp.Length; i++) {
				hullPlan[i % width, i / width] = hp[i];
			}
		}

		if (((TagCompound) tag).Contains("cmx")) {
			int cmx = (int) tag["cmx"];
			int cmy = (int) tag["cmy"];
			commandModuleLoc = new IntPair(cmx, cmy);
		}

		if (((TagCompound) tag).Contains("mps")) {
			Vector3[] mp = (Vector3[]) tag["mps"];
			modulePlans = new List<ShipPlan.ModulePlan>();
			foreach (Vector3 v in mp) {
				ShipPlan.ModulePlan modulePlan = new ShipPlan.ModulePlan(
					(ShipPlan.ModuleType) (int) v.x,
					(int) v.y,
					(int) v.z);
				modulePlans.Add(modulePlan);
			}
		}

		if (((TagCompound) tag).Contains("sn")) {
			shipName = (string) tag["sn"];
		}

		if (((TagCompound) tag).Contains("ct")) {
			customTexture = (byte[]) tag["ct"];
		}

		if (((TagCompound) tag).Contains("cbmt")) {
			customBumpMapTexture = (byte[]) tag["cbmt"];
		}
	}

	/// <summary>
	/// Save the ship
	/// </summary>
	/// <param name="data">An empty TagCompound that we will add
	/// our ship data elements to</param>
	private TagCompound WriteData(TagCompound data) {
		data.Add("s", new TagString(shipType));

		// Module plan
		Vector3[] mp = new Vector3[modulePlans.Count];
		int i = 0;
		foreach (ShipPlan.ModulePlan mps in modulePlans) {
			mp[i] = new Vector3((int) mps.moduleType, mps.locX, mps.locY);
			i++;
		}
		data.Add("mps", new TagVector3Array(mp));

		// Store hull plan
		if (this.hullPlan != null) {
			int width = this.hullPlan.GetLength(0);
			int height = this.hullPlan.GetLength(1);
			data.Add("hw", new TagInt(width));
			data.Add("hh", new TagInt(height));
			int[] h = new int[width * height];
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					h[x + y * width] = this.hullPlan[x, y];
				}
			}
			data.Add("hp", new TagIntArray(h));
		}

		data.Add("cmx", new TagInt(commandModuleLoc.x));
		data.Add("cmy", new TagInt(commandModuleLoc.y));

		data.Add("sn", new TagString(shipName));

		if (customTexture != null) {
			data.Add("ct", new TagByteArray(customTexture));
		}
		if (customBumpMapTexture != null) {
			data.Add("cbmt", new TagByteArray(customBumpMapTexture));
		}

		return data;
	}

	#endregion
}
