/*
 * Pool of 24 intern characters, twelve female and twelve male with persons 0 to 11, built lazily
 * on the first GetCharacter call. GetCharacter hands out the first one not in use and marks it;
 * ReturnCharacter frees it; null comes back once all 24 are taken. The sprite arrays are indexed
 * by person for heads and by rank for uniforms.
 */
using UnityEngine;

public class Characters : MonoBehaviour {
	public Sprite[] femaleUniforms;
	public Sprite[] maleUniforms;
	public Sprite[] females;
	public Sprite[] males;
	/// <summary>
	/// Excluded from Unity serialization, so the array starts null and GetCharacter builds it.
	/// </summary>
	[System.NonSerializedAttribute]
	public Character[] characters;

    public void Awake ()
    {

    }

    private void Init ()
    {
	    // Sexes are interleaved in this order, and GetCharacter hands them out the same way:
	    // female 0, then male 0, male 1, female 1, and so on.
	    characters = new Character[24];
	    characters[0] = new Character(Character.RANK.INTERN, true, false, 0);
	    characters[1] = new Character(Character.RANK.INTERN, false, false, 0);
	    characters[2] = new Character(Character.RANK.INTERN, false, false, 1);
	    characters[3] = new Character(Character.RANK.INTERN, true, false, 1);
	    characters[4] = new Character(Character.RANK.INTERN, true, false, 2);
	    characters[5] = new Character(Character.RANK.INTERN, true, false, 3);
	    characters[6] = new Character(Character.RANK.INTERN, false, false, 2);
	    characters[7] = new Character(Character.RANK.INTERN, true, false, 4);
	    characters[8] = new Character(Character.RANK.INTERN, false, false, 3);
	    characters[9] = new Character(Character.RANK.INTERN, false, false, 4);
	    characters[10] = new Character(Character.RANK.INTERN, true, false, 5);
	    characters[11] = new Character(Character.RANK.INTERN, false, false, 5);
	    characters[12] = new Character(Character.RANK.INTERN, false, false, 6);
	    characters[13] = new Character(Character.RANK.INTERN, true, false, 6);
	    characters[14] = new Character(Character.RANK.INTERN, true, false, 7);
	    characters[15] = new Character(Character.RANK.INTERN, false, false, 7);
	    characters[16] = new Character(Character.RANK.INTERN, false, false, 8);
	    characters[17] = new Character(Character.RANK.INTERN, false, false, 9);
	    characters[18] = new Character(Character.RANK.INTERN, true, false, 8);
	    characters[19] = new Character(Character.RANK.INTERN, true, false, 9);
	    characters[20] = new Character(Character.RANK.INTERN, false, false, 10);
	    characters[21] = new Character(Character.RANK.INTERN, true, false, 10);
	    characters[22] = new Character(Character.RANK.INTERN, true, false, 11);
	    characters[23] = new Character(Character.RANK.INTERN, false, false, 11);
    }

	// obtain a character that isn't spoken for yet.
	public Character GetCharacter() {
  		if (characters == null) {
    		Init ();
    	}

		// Scans from the start, so a returned character is the next one reused.
		foreach (Character c in characters) {
			if(!c.inUse) {
				c.inUse = true;
				return c;
			}
		}
		return null;
	}

	// return a character back to the pool of characters to use.
	public void ReturnCharacter(Character c) {
		// Frees the character without checking whether it came from this pool.
		c.inUse = false;
	}

	public void LateUpdate() {
	}
}
