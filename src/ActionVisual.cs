using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

/// <summary>
/// Using a customized VisualElement we can use to get general visual feedback.
/// <para></para> Creates an icon element and an text element to provide information.
/// </summary>
public class ActionVisual : VisualElement
{
    private ActionIconDefinition m_ActionIcon;

    private readonly InputActionReference m_InputContext;

    private string m_CurrentControlScheme;
    private readonly string m_FlavorText;
    private readonly bool m_Inverted;

    /// <summary>
    /// Adds an icon and a label as children. Inverted adds reverseFlexRow so a stylesheet can swap
    /// their order. The element starts hidden until its visibility is changed.
    /// </summary>
    public ActionVisual(ActionIconDefinition actionIconDefinition, InputActionReference inputContext, string flavorText, bool inverted)
    {
        m_ActionIcon = actionIconDefinition;
        m_InputContext = inputContext;
        VisualElement actionIcon = new VisualElement()
        {
            style =
            {
                backgroundImage = m_ActionIcon.Icon.texture
            },
            name = "ActionIcon"
        };
        Add(actionIcon);
        var actionText = new Label(flavorText)
        {
            name = "ActionDescription"
        };
        Add(actionText);
        
        if (inverted)
        {
            AddToClassList("reverseFlexRow");
        }
        
        name = "ActionVisual";
        
        style.visibility = Visibility.Hidden;
    }
}
