/*
 * A category button whose click either opens the subcategory page with its topics or, in ban mode,
 * toggles the category's ban mark. Initialize stores the Category and the mode and must run before
 * any click. Marking a category for a ban goes through ConfirmCategoryPage, which calls
 * SelectToBan back; unmarking happens directly. Each change makes CategorySetPage.CheckBanSet
 * recount the marks.
 */
using Assets.Brareto.Scripts.DataTypes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CategoryElement : MonoBehaviour, IPointerClickHandler {

	public Text categoryNameUI;
	public Category data;
	public UIManagerEventHelper categoryElement_SubcategoryPage;
	public UIManagerEventHelper confirmBan;

	public Sprite redButton;
	public Sprite normalButton;
	public Image button;
	/// <summary>
	/// Read by CategorySetPage.CheckBanSet when it counts the banned categories.
	/// </summary>
	public bool isSelectedToBan;
	public bool isBanCategory;

	private CategorySetPage categorySetPage;
	private SubcategoryPage subcategoryPage;
	private Room room;
	private ConfirmCategoryPage confirmCategoryPage;
	private string categoryName;

	public void Initialize(Category data, bool isBanCategory) {
		categorySetPage = UBuild.ServiceLocator.GetInstance().categorySetPage;
		room = UBuild.ServiceLocator.GetInstance().room;
		subcategoryPage = UBuild.ServiceLocator.GetInstance().subcategoryPage;
		this.data = data;
		categoryNameUI.text = data.category_name;
		categoryName = data.category_name;
		this.isBanCategory = isBanCategory;
		confirmCategoryPage = UBuild.ServiceLocator.GetInstance().confirmCategoryPage;
	}

	public void OnPointerClick(PointerEventData eventData) {
		if(isBanCategory == false) {
			categoryElement_SubcategoryPage.EnableLayer();
			subcategoryPage.ShowSubcategorys(data.Topics);
		} else {
			// Unmarking needs no confirmation: the sprite reverts and the flag flips back at once.
			if(isSelectedToBan) {
				button.sprite = normalButton;
				isSelectedToBan = !isSelectedToBan;
				categorySetPage.CheckBanSet();
			} else {
				confirmCategoryPage.ShowConfirmWindow(this, categoryName);
			}
		}
	}

	/// <summary>
	/// Called from ConfirmCategoryPage.SetYes after the player agrees; it marks the button red and
	/// triggers the recount that sends the bans once two are marked.
	/// </summary>
	public void SelectToBan() {
		button.sprite = redButton;
		isSelectedToBan = !isSelectedToBan;
		categorySetPage.CheckBanSet();
	}
}
