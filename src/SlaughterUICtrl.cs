/*
 * Shows a slaughter count with title and number animations, then swaps them for a rising "+score"
 * label. SetSlaughter stores the score that ShowPlusScore later prints, so it must come first;
 * HidePlusScore hides the label again.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlaughterUICtrl : MonoBehaviour {

    [SerializeField]
    private Animator titleAnim;
    [SerializeField]
    private Animator numberAnim;
    [SerializeField]
    private IntegerRunner numberUI;
    [SerializeField]
    private Animator plusScoreAnim;
    [SerializeField]
    private Text plusScoreUI;

    private int plusScore;

    public void SetSlaughter(int number, int _plusScore)
    {
        // The number effect is enabled only above 2, so 3 or more animates while 1 or 2 does not.
        numberUI.SetNumber(number, number > 2);
        titleAnim.gameObject.SetActive(true);
        numberAnim.gameObject.SetActive(true);
        titleAnim.SetTrigger("slaughtertitle");
        numberAnim.SetTrigger("slaughternumber");

        plusScore = _plusScore;
    }

    public void ShowPlusScore()
    {
        titleAnim.gameObject.SetActive(false);
        numberAnim.gameObject.SetActive(false);
        // Prints the score stored by the last SetSlaughter, e.g. "+50".
        plusScoreUI.text = "+" + plusScore.ToString();
        plusScoreUI.gameObject.SetActive(true);

        plusScoreAnim.SetTrigger("moveup");
    }

    public void HidePlusScore()
    {
        plusScoreUI.gameObject.SetActive(false);
    }
}
