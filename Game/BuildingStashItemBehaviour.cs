/*
 * Displays one stashed building: Init draws its image, sets brace-wrapped name and level text and
 * stores the building; the increment, decrement and zero methods change a count that UpdateStamp
 * shows on a stamp.
 */
using UnityEngine;

public class BuildingStashItemBehaviour : MonoBehaviour {
	public SpriteText name;
	public SpriteText level;
	public SpriteText quantity;
	public GameObject stamp;
	public GameObject buildingHolder;
	public UIButton button;
	
	private int counter;
	
	public SOLNOZO.Model.Building BuildingData { get; private set; }

	public void Init (SOLNOZO.Model.Building building) {
		GameObjectExt.InstanciateBuildingImage (buildingHolder, null, building.stats, building, true);

		this.name.Text = "{" + building.GetName () + "}";

		if (building.IsGuildHouse ()) {
			// Guild houses show one level less, so stored level 3 reads level 2 and stored level 1
			// reads destroyed.
			level.Text = (building.GetLevel () != 1) ? " {level} " + (building.GetLevel () - 1) : " {destroyed}";
		} else {
			level.Text = "{level} " + building.GetLevel ();
		}
		
		BuildingData = building;
	}

	public void IncrementCounter() {
		counter ++;
		UpdateStamp ();
	}

	public void DecrementCounter() {
		counter --;
		UpdateStamp ();
	}
	
	public void ZeroCounter() {
		counter = 0;
		UpdateStamp ();
	}
	
	public bool IsEmpty() {
		return counter == 0;
	}
	
	public void UpdateStamp() {
		// Hidden at counts of one or less; the quantity text then keeps its last value.
		stamp.SetActive(counter > 1);
		
		if(counter > 1) {
			quantity.Text = counter.ToString();
		}
	}
}
