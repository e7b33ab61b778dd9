/*
 * Asset type pairing an input binding name with the sprite shown for it, tagged with a control
 * scheme and an uppercase GUID string ID.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Action Icon", menuName = "ScriptableObject_Data/New_ActionIconDefinition", order = 1)]
public class ActionIconDefinition : ScriptableObject
{
    public string ID = System.Guid.NewGuid().ToString().ToUpper();
    public string BindingName;
    public Sprite Icon;
    public enum ControlSchemes { Keyboard, Virtual, Gamepad, XBox, PS4 }
    public ControlSchemes PrimaryControlScheme;
}
