/// <summary>
/// Declares an Interactable subtype with no members of its own.
/// </summary>
public class NPCInteract : Interactable
{
}
