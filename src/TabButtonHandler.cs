/*
 * Moves UI focus with Tab. When something is selected and Tab is pressed, focus moves to the
 * navigation neighbour below, or above when Shift is held. When there is no such neighbour, focus
 * wraps to the far end of the chain.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class TabButtonHandler : MonoBehaviour
{
    private EventSystem system;


    void Start()
    {
        system = EventSystem.current;
    }

    void Update()
    {
        if (system.currentSelectedGameObject != null)
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                Selectable next = system.currentSelectedGameObject.GetComponent<Selectable>();

                if (next != null)
                {
                    bool shiftPressed = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                    // These lookups follow each Selectable's navigation settings, not the order of
                    // the objects in the hierarchy.
                    Selectable newNext = shiftPressed ? next.FindSelectableOnUp() : next.FindSelectableOnDown();

                    if (newNext != null)
                    {
                        next = newNext;

                    }
                    else
                    {
                        // Wrap around
                        next = shiftPressed ? FindLowestSelectable(next) : FindHighestSelectable(next);
                    }
                    

                    InputField inputField = next.GetComponent<InputField>();

                    // A legacy InputField gets a simulated click so it starts editing; TMP input
                    // fields do not match this check.
                    if (inputField != null)
                        inputField.OnPointerClick(new PointerEventData(system));

                    system.SetSelectedGameObject(next.gameObject);
                }
            }
        }
    }

    private Selectable FindLowestSelectable(Selectable selectable)
    {
        Selectable current = selectable;
        while (current.FindSelectableOnDown() != null)
        {
            current = current.FindSelectableOnDown();
        }
        return current;
    }

    private Selectable FindHighestSelectable(Selectable selectable)
    {
        Selectable current = selectable;
        while (current.FindSelectableOnUp() != null)
        {
            current = current.FindSelectableOnUp();
        }
        return current;
    }
}
