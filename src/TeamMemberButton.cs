/*
 * Shows a character's doll under characterPivot and destroys the previous doll first; a null
 * character leaves the pivot empty, and clicks are ignored.
 */
using UnityEngine;


public class TeamMemberButton : MonoBehaviour
{
    [SerializeField]
    Transform characterPivot;
    
    Doll doll;


    public void ChangeCharacter(Character character)
    {
        if (doll)
        {
            Destroy(doll.gameObject);
            doll = null;
        }

        if (character)
        {
            doll = Instantiate(character.LoadDoll());
            Hierarchy.ChangeParent(doll, characterPivot, false);
        }        
    }


    public void OnClicked()
    {
    }
}
