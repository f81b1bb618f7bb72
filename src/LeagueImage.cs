/*
 * Sets a league or tournament sprite by id, looking it up in the matching sprite table from the
 * service locator. Without an argument, the id comes from the user's own league or first
 * tournament.
 */
using Assets.Brareto.Scripts.DataTypes;
using UnityEngine;
using UnityEngine.UI;

public class LeagueImage : MonoBehaviour
{
    public TypeOfImage typeOfImage;
    public Image image;

    User user;

    public void Initialize()
    {
        user = UBuild.ServiceLocator.GetInstance().user;
        Refresh();
    }

    public void Refresh()
    {
        // A tournament image for a user with no tournaments leaves the sprite unchanged.
        if (typeOfImage == TypeOfImage.Tournament && user.userInfo.TournamentUsers.Length < 1) return;
        Refresh(typeOfImage == TypeOfImage.League ? user.userInfo.League.id : user.userInfo.TournamentUsers[0].tournament_id);
    }

    public void Refresh(int id)
    {
        // An id of 0 is shown with the sprite for index 1.
        if (id == 0) id = 1;
        if (typeOfImage == TypeOfImage.League) image.sprite = GetSpriteFrom(id, UBuild.ServiceLocator.GetInstance().leagueSprites);
        else image.sprite = GetSpriteFrom(id, UBuild.ServiceLocator.GetInstance().tournamentSprites);
    }

    /// <summary>
    /// A linear search returns the first sprite with that index, or null when none matches, which
    /// clears the image.
    /// </summary>
    public Sprite GetSpriteFrom(int index, UBuild.IndexedSprite[] sprites)
    {
        foreach (UBuild.IndexedSprite sprite in sprites)
        {
            if (sprite.index == index) return sprite.sprite;
        }
        return null;
    }

    public enum TypeOfImage
    {
        League, Tournament
    }
}
