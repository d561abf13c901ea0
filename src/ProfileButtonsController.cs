/*
 * Travel-mode toolbar: a click paints the pressed button yellow, the rest white, and stores the
 * matching mode in the static CurrentModeType that route searches read.
 */
using UnityEngine;
using UnityEngine.UI;
public class ProfileButtonsController : MonoBehaviour
{
    [SerializeField] private Button[] buttons;
    public static ModeType CurrentModeType;
    private ModeType[] modeTypes = { ModeType.Walking, ModeType.Cycling, ModeType.Driving };

    private void Awake()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            // Each listener captures its own index; button i maps to modeTypes[i], so buttons must
            // follow Walking, Cycling, Driving order and number at most three.
            int index = i;
            buttons[i].onClick.AddListener(() =>
            {
                SetActiveButton(index);
                SetCurrentProfileType(index);
            });
        }
    }

    private void SetActiveButton(int index)
    {
        ResetButtons();
        buttons[index].GetComponent<Image>().color = Color.yellow;
    }

    private void SetCurrentProfileType(int index)
    {
        CurrentModeType = modeTypes[index];
    }
    private void ResetButtons()
    {
        foreach (Button button in buttons)
        {
            button.GetComponent<Image>().color = Color.white;
        }
    }
}
