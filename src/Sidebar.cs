/*
 * Animated side menu that shows the user's name and rating and keeps one page button highlighted.
 */
using UnityEngine;
using UnityEngine.UI;

public class Sidebar : MonoBehaviour {

    public Animator animator;

    public Text userName;
    public Text rating;

    public SideMenuPageButton[] pageButtons;

	public void Show()
    {
        animator.SetTrigger("Show");
    }

    public void Hide()
    {
        animator.SetTrigger("Hide");
    }

    public void SetInfo(string name, int rating)
    {
        userName.text = name;
        this.rating.text = rating.ToString();
    }

    public void highlightPageButtonOn(SideMenuPageButton pageButton)
    {
        // Clears every listed button first, so a button missing from pageButtons still lights but
        // is never cleared.
        foreach (SideMenuPageButton currentPageButton in pageButtons)
        {
            currentPageButton.HighlightOff();
        }

        pageButton.HighlightOn();
    }
}
