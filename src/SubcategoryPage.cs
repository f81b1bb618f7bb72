/*
 * Lists subcategories as clickable elements. SubcategoryPage replaces its children with one
 * SubcategoryElement per entry. Clicking an element stores the chosen category and subcategory ids
 * on the shared Room, opens the category-set layer, and asks the category set page to build its
 * ban set.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Brareto.Scripts.DataTypes;

public class SubcategoryElement : MonoBehaviour {
    public Text topicName;
    public Subcategory data;
    private Room room;
    public UIManagerEventHelper categorySetLayer;
    private CategorySetPage categorySetPage;

    /// <summary>
    /// Must run before Click, because Click reads data and room, which are set only here.
    /// </summary>
    public void Initialize (Subcategory data) {
        categorySetPage = UBuild.ServiceLocator.GetInstance().categorySetPage;
        room = UBuild.ServiceLocator.GetInstance().room;
        topicName.text = data.topic_name;
        this.data = data;
    }

    public void Click() {
        room.selectedCategoryId = data.category_id;
        room.selectedSubcategoryId = data.id;
        categorySetLayer.EnableLayer();
        categorySetPage.CreateCategoryBanSet();
    }
}

public class SubcategoryPage : MonoBehaviour{
	public Transform subcategoryRoot;
	public GameObject subcategoryPrefab;

	public void ShowSubcategorys(Subcategory[] data) {
		// Old elements are only queued for destruction, so for the rest of this frame they stay
		// children alongside the new ones.
		Reset();
		foreach (var item in data) {
			var gameobj = Instantiate(subcategoryPrefab, subcategoryRoot);
			gameobj.GetComponent<SubcategoryElement>().Initialize(item);
		}
	}

	public void Reset() {
		if (subcategoryRoot.childCount == 0) {
            return;
        }
        GameObject[] children = new GameObject[subcategoryRoot.childCount];
        for (int i = 0; i < subcategoryRoot.childCount; i++) {
            children[i] = subcategoryRoot.GetChild(i).gameObject;
        }

        for (int i = 0; i < children.Length; i++) {
            Destroy(children[i]);
        }
	}
}
