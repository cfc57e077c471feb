/*
 * Shows the editor shop's category menu: each Open method dismisses the menu and opens the detail
 * popup on one category, and that popup's Close calls BringBack to show the menu again.
 */
using UnityEngine;

public class EditorShopMenuPopupBehaviour : GenericPopupBehaviour
{
	public UIButton option1;
	public UIButton option2;
	public UIButton option3;
	public UIButton option6;
	public EditorShopDetailPopupBehaviour detailPopup; 
	
	public void BringBack()
	{
		Display();
	}

	void Start()
	{
		// Each option button invokes its method on this script, which is how the Open methods are
		// reached.
		option1.scriptWithMethodToInvoke = this;
		option2.scriptWithMethodToInvoke = this;
		option3.scriptWithMethodToInvoke = this;
		option6.scriptWithMethodToInvoke = this;
		
		option1.Text = "{Shop_Option1}";
		option2.Text = "{Shop_Option2}";
		option3.Text = "{Shop_Option3}";
		option6.Text = "{Special}";
		
		base.Start();
	}
	
	void OpenResources()
	{
		panel.Dismiss();
		
		detailPopup.DisplayCategory(SOLNOZO.Model.ShopStats.Category.Resources);
	}
	
	void OpenDefenses()
	{
		panel.Dismiss();
		
		detailPopup.DisplayCategory(SOLNOZO.Model.ShopStats.Category.Defenses);
	}
	
	void OpenArmy()
	{
		panel.Dismiss();
		
		detailPopup.DisplayCategory(SOLNOZO.Model.ShopStats.Category.Army);
	}
	
	
	void OpenSpecial()
	{
		panel.Dismiss();
		
		detailPopup.DisplayCategory(SOLNOZO.Model.ShopStats.Category.Special);
	}	
	
}
