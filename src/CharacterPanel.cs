using UnityEngine;
using UnityEngine.UI;


// Class: Character Panel
// Used to display the character panel.
public class CharacterPanel : MonoBehaviour {
	// Field: characterHead
	public Image characterHead;
	// Field: characterBody
	public Image characterBody;
	// Field: characterText
	public Text characterText;

	private Character showingCharacter;

	/*
	 * ShowCharacter( Character c )
	 * Display the character in the character panel
	 * Parameters
	 * 	c		Character - the character to display.
	 */
	public void ShowCharacter( Character c ) {
		if( !gameObject.activeSelf ) {
			gameObject.SetActive(true);
		}
		// Sprites are reloaded only when a different character (by value) is shown.
		if (c != showingCharacter) {

		if( c.female ) {
			// person indexes the sprite arrays directly, with no % 12, and rank indexes the
			// uniforms. Both arrays need an entry for every value used.
			characterHead.sprite = GameSpace.instance.characters.females[ c.person ];
			characterBody.sprite = GameSpace.instance.characters.femaleUniforms[ (int)c.rank ];
		} else {
			characterHead.sprite = GameSpace.instance.characters.males[ c.person ];
			characterBody.sprite = GameSpace.instance.characters.maleUniforms[ (int)c.rank ];
		}

		characterText.text = c.GetRankString() + "\n" + c.GetName();
		showingCharacter = c;
		}
	}

	/*
	 * HideCharacter()
	 * Hide the character when there is no need to showing anything.
	 */
	public void HideCharacter() {
		if( gameObject.activeSelf ) {
			gameObject.SetActive(false);
		}
		// Cleared so the next ShowCharacter redraws even for the same character.
		showingCharacter = null;
	}
}
