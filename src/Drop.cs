using System;
using UnityEngine;

[SelectionBase]
public class Drop : MonoBehaviour
{
	public enum OutlineModes
	{
		None,
		Outlined,
		Glow
	}

	/// <summary>
	/// Hides Component.transform with a cached reference filled in Awake, so it is null until Awake
	/// has run.
	/// </summary>
	private Transform transform;
	private Rigidbody2D body;
	private CircleCollider2D[] circleColliders;

	[SerializeField]
	private int sourceIndex = -1;

	[SerializeField]
	private Character character;

	[SerializeField]
	private float dollScaling;

	[SerializeField]
	private Doll doll;
	[SerializeField]
	private Material normalMaterial;
	[SerializeField]
	private Material outlineMaterial;
	[SerializeField]
	private Material glowMaterial;

	[SerializeField]
	private float shakeForce;
	[SerializeField]
	private float shakeAngleRange;

	private Doll.ChainStates chainState;

	//
	//Properties
	//
	public Transform Transform{
		get { return transform; }
	}
	public Rigidbody2D Body{
		get { return body; }
	}
	public CircleCollider2D[] CircleColliders{
		get { return circleColliders; }
	}
	public int SourceIndex{
		get { return sourceIndex; }
	}
	public Character Character{
		get { return character; }
	}


	//
	public Doll Doll{
		get{ return doll; }
	}
	public Doll.ChainStates ChainState{
		get{ return chainState; }
	}
	/// <summary>
	/// A drop can only join a new chain while it is active in the scene and not already part of a
	/// chain.
	/// </summary>
	public virtual bool IsEligibleForMatching {
		get { return gameObject.activeInHierarchy && chainState == Doll.ChainStates.NoChain; }
	}

	//
	//Initialisation
	//
	protected void Awake()
	{
		transform = GetComponent<Transform>();
		body = GetComponent<Rigidbody2D>();
		circleColliders = GetComponents<CircleCollider2D>();
	}
	protected void Start()
	{
		doll.MakeDrop();
		// Multiplies rather than assigns, so any scale already set on the prefab is kept and then
		// adjusted for the bowl.
		transform.localScale = transform.localScale * doll.BowlScaleOffset;
		
		//By default, show default colour
		if (outlineMaterial != null) {
			doll.ChangeAllMaterials(normalMaterial);
		}
	}

	/// <summary>
	/// Move and release the drop
	/// </summary>
	/// <param name="position">Position.</param>
	public void Launch(Vector2 position)
	{
		transform.position = position;
		// Launching always resets the chain state, so a recycled drop comes back eligible for
		// matching.
		ChangeChainState(Doll.ChainStates.NoChain);
	}
	/// <summary>
	/// Shake hit bowl
	/// </summary>
	public void Shake()
	{
		// The angle is centred on straight up: 90 plus or minus half the range, e.g. a range of 40
		// gives 70 to 110 degrees.
		float angle = 90f + UnityEngine.Random.Range(-0.5f, 0.5f) * shakeAngleRange;
		// Scaling by gravityScale keeps the jump height similar for bodies with different gravity.
		Vector2 force = new Vector2(Mathf.Cos(Mathf.Deg2Rad * angle), Mathf.Sin(Mathf.Deg2Rad * angle)) * shakeForce * body.gravityScale;
		force *= 0.85f;	//scale back the force
		body.AddForce(force, ForceMode2D.Impulse);
	}

	/// <summary>
	/// Sets the frozen state of the rigidbody
	/// </summary>
	/// <param name="frozen">If set to <c>true</c> frozen.</param>
	public void SetFrozen(bool frozen) {
		// A kinematic body ignores forces and gravity, so Shake has no effect while frozen.
		body.isKinematic = frozen;
	}

	/// <summary>
	/// Changes the outline mode.
	/// </summary>
	/// <param name="mode">Mode.</param>
	public void SetOutlineMode(Drop.OutlineModes mode)
	{
		// Same switch as in Start: with no outline material every mode is ignored.
		if (outlineMaterial != null) {
			switch (mode) {
			case Drop.OutlineModes.None:
				doll.ChangeAllMaterials(normalMaterial);
				break;
			case Drop.OutlineModes.Outlined:
				doll.ChangeAllMaterials(outlineMaterial);
				break;
			case Drop.OutlineModes.Glow:
				doll.ChangeAllMaterials(glowMaterial);
				break;
			}
		}
	}
	/// <summary>
	/// Changes the chain state of the drop and its doll.
	/// </summary>
	/// <param name="chainState">Chain state.</param>
	public void ChangeChainState(Doll.ChainStates chainState)
	{
		this.chainState = chainState;
		doll.ChangeChainState(chainState);
	}
	/// <summary>
	/// Gets the transform of the visible part of the doll
	/// </summary>
	/// <returns>The visuals transform.</returns>
	public Transform GetVisualsTransform() {
		return doll == null ? null : doll.transform;
	}
	/// <summary>
	/// Create a ready-to-be-prefab version of this drop
	/// </summary>
	/// <returns>The prefab.</returns>
	public Drop CreatePrefab(int prefabIndex)
	{
		// The copy is deactivated at once so its Awake and Start are held back until Create
		// activates a clone of it.
		Drop resultPrefab = Instantiate(this);
		resultPrefab.name = name;
		resultPrefab.gameObject.SetActive(false);
		// sourceIndex stays -1 until a prefab is made, and it is written to the copy, not to this
		// drop.
		resultPrefab.sourceIndex = prefabIndex;
		InitialisePrefab(resultPrefab);
		return resultPrefab;
	}
	//Create a ready-to-be-prefab version of this drop, with a different doll visual
	public Drop CreatePrefab(Character character, int prefabIndex)
	{
		Drop resultPrefab = Instantiate(this);
		resultPrefab.name = character.name + "DropPrefab";
		resultPrefab.gameObject.SetActive(false);
		resultPrefab.sourceIndex = prefabIndex;
		resultPrefab.character = character;

		//Create a copy of it on the drop
		resultPrefab.doll = Instantiate(character.LoadDoll());
		Hierarchy.ChangeParent(resultPrefab.doll, resultPrefab, false);

		//Bring all children to front
		resultPrefab.doll.MakeDrop();

		//Add circle colliders (cannot do this on a childed object I think)
		for (int i=0; i<character.Colliders.Length; i++) {
			Character.Circle colliderInfo = character.Colliders[i];
			CircleCollider2D colliderComponent = resultPrefab.gameObject.AddComponent<CircleCollider2D>();
			colliderComponent.offset = colliderInfo.Center;
			colliderComponent.radius = colliderInfo.Radius;
		}
		InitialisePrefab(resultPrefab);

		return resultPrefab;
	}
	private void InitialisePrefab(Drop resultPrefab)
	{
		Doll dollComponent = resultPrefab.doll;
		// Adding 1 keeps the modifier at 1 or above, so index 0 is passed as 1 and -1 as 0.
		dollComponent.AppendSortModifier(Doll.SortModifier.DropIndex(resultPrefab.sourceIndex + 1));
		dollComponent.ChangeAllSortLayers(SortingLayer.NameToID("Body"));
	}
	/// <summary>
	/// Create an object from this prefab, and activate it
	/// </summary>
	/// <returns>The spawned drop.</returns>
	public Drop Create()
	{
		Drop drop = Instantiate(this);
		// Drops built from a character take its name; others keep the prefab's name.
		drop.name = character != null ? character.name : name;
		// Activating the clone runs its Awake and Start, which cache components and scale the
		// doll.
		drop.gameObject.SetActive(true);
		return drop;
	}

	//
	//Cleanup
	//
	// Overridable method to handle the event that prefab created from this drop is going to be recycled.
	public virtual void WillRecycle()
	{
		
	}
}
