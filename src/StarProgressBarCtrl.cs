/*
 * Drives a progress slider with three star markers placed along it at given fractions of the bar's
 * width. Initial positions the markers and caches their ObjectSwitch components; UpdateRatio then
 * moves the slider and turns each star on once its ratio is reached, triggering its "expansion"
 * animation and raising onStarOnEvent with the star's number. Stars are only switched on here,
 * never off.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarProgressBarCtrl : MonoBehaviour {

    [SerializeField][Header("UI")]
    private Slider progressbar;
    [SerializeField]
    private RectTransform star1;
    private ObjectSwitch star1switch;
    [SerializeField]
    private Animator star1Ani;
    [SerializeField]
    private RectTransform star2;
    private ObjectSwitch star2switch;
    [SerializeField]
    private Animator star2Ani;
    [SerializeField]
    private RectTransform star3;
    private ObjectSwitch star3switch;
    [SerializeField]
    private Animator star3Ani;

    [ReadOnly][SerializeField][Header("Read Only Values")]
    private float star1ratio;
    [SerializeField][ReadOnly]
    private float star2ratio;
    [SerializeField][ReadOnly]
    private float star3ratio;

    /// <summary>
    /// Listeners receive the star number, 1 to 3, when that star turns on.
    /// </summary>
    public IntUnityEvent onStarOnEvent = new IntUnityEvent();

	public void Initial(float _star1ratio, float _star2ratio, float _star3ratio = 1.0f)
    {
        star1ratio = _star1ratio;
        star2ratio = _star2ratio;
        star3ratio = _star3ratio;

        // Markers sit at ratio times the bar width with their height kept, e.g. width 400 and
        // star1ratio 0.25 gives x = 100.
        float length = GetComponent<RectTransform>().sizeDelta.x;
        star1.anchoredPosition = new Vector2(star1ratio * length, star1.anchoredPosition.y);
        star2.anchoredPosition = new Vector2(star2ratio * length, star2.anchoredPosition.y);
        star3.anchoredPosition = new Vector2(star3ratio * length, star3.anchoredPosition.y);

        star1switch = star1.GetComponent<ObjectSwitch>();
        star2switch = star2.GetComponent<ObjectSwitch>();
        star3switch = star3.GetComponent<ObjectSwitch>();
	}

    public void UpdateRatio(float ratio)
    {
        // Before Initial the switches are unset, so the call does nothing, not even moving the
        // slider.
        if (star1switch == null)
            return;

        progressbar.value = ratio;

        // Star 3 is checked first, so a jump past all three ratios fires events 3, 2, 1 in that
        // order; a star whose switch is already on is skipped, so each fires once.
        if (ratio >= star3ratio && star3switch.IsOn == false)
        {
            star3switch.IsOn = true;
            star3Ani.SetTrigger("expansion");
            onStarOnEvent.Invoke(3);
        }

        if (ratio >= star2ratio && star2switch.IsOn == false)
        {
            star2switch.IsOn = true;
            star2Ani.SetTrigger("expansion");
            onStarOnEvent.Invoke(2);
        }

        if (ratio >= star1ratio && star1switch.IsOn == false)
        {
            star1switch.IsOn = true;
            star1Ani.SetTrigger("expansion");
            onStarOnEvent.Invoke(1);
        }
    }
}
