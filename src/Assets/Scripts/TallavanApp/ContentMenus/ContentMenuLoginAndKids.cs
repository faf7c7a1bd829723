using UnityEngine;

// The login and kids menu: lists the account's kids (KidManagement refreshes the list when shown).
public class ContentMenuLoginAndKids : AbstractSpecificContentMenu
{
    public KidManagement kidManagement;
}
