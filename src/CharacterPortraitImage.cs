/*
 * Puts a character's regular portrait on the required Image and picks the material by casting the
 * presentation to an index into presentationMaterials: Available 0, Locked 1, SpecialLocked 2.
 */
using UnityEngine;
using UnityEngine.UI;

[
	RequireComponent(typeof(Image))
]
public class CharacterPortraitImage:
	MonoBehaviour {

	public enum PortraitPresentations {
		Available,
		Locked,
		SpecialLocked,
	}


	private Image image;


	[SerializeField]
	[NamedArrayElements(typeof(PortraitPresentations))]
	private Material[] presentationMaterials;


	protected void Awake() {
		this.image = GetComponent<Image>();
	}


	public void ChangeCharacter(Character character, PortraitPresentations presentation) {
		image.sprite = character.LoadRegularPortrait();
		image.material = presentationMaterials[(int) presentation];
	}
}
