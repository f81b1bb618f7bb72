/*
 * Confirmation dialog for banning a category. ShowConfirmWindow remembers the clicked
 * CategoryElement and opens the dialog. Both answers reopen the category set layer, and only
 * SetYes calls SelectToBan on the stored element.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmCategoryPage : MonoBehaviour {

	public UIManagerEventHelper confirmCategory;
	public UIManagerEventHelper categorySet;
	public Text text;

	private CategoryElement origin;

	public void ShowConfirmWindow(CategoryElement origin, string categoryName) {
		text.text = string.Format("Вы уверены, что хотите запретить в следующем раунде категорию {0} ?", categoryName);
		confirmCategory.EnableLayer();
		this.origin = origin;
	}

	public void SetYes() {
		categorySet.EnableLayer();
		origin.SelectToBan();
	}

	public void SetNo() {
		categorySet.EnableLayer();
	}
}
