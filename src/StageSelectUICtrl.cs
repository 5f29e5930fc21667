/*
 * Controls one stage button in a stage select list, with locked, unlocked and selected looks.
 * Initial sets the label, lock state and stars and resets the button to unselected; SetSelected
 * then switches between the selected and unlocked looks. SetSelected(false) restores the unlocked
 * sprite and colors, not the locked ones.
 */
using UnityEngine;
using UnityEngine.UI;

public class StageSelectUICtrl : MonoBehaviour {

    public Button stageButton;
    public Button playButton;
    public Text text;
    public Image bg;
    public Sprite unlockBg;
    public Sprite lockBg;
    public Sprite selectedBg;
    public Color unlockBgColor;
    public Color selectedBgColor;
    public Color unlockNumColor;
    public Color lockNumColor;
    public Color selectedNumColor;
    public Animator bgAni;
    public GameObject unselectedObj;
    public GameObject lockObj;

    public ObjectSwitch star1;
    public ObjectSwitch star2;
    public ObjectSwitch star3;

    public void Initial(string textstr, int star,bool locked)
    {
        text.text = textstr;
        playButton.gameObject.SetActive(false);
        unselectedObj.SetActive(true);
        // The highlight animation is turned off here, so reusing a button that was selected starts
        // it plain.
        bgAni.SetBool("expansion_light", false);

        // A locked stage cannot be clicked and shows the lock object instead of its stars.
        stageButton.interactable = !locked;
        lockObj.SetActive(locked);
        star1.gameObject.SetActive(!locked);
        star2.gameObject.SetActive(!locked);
        star3.gameObject.SetActive(!locked);

        if (locked == true)
        {
            bg.sprite = lockBg;
            bg.SetNativeSize();
            // SetNativeSize resizes to the sprite, and the scale reset undoes any scaling left
            // from an earlier state.
            bg.GetComponent<RectTransform>().localScale = Vector3.one;
            text.color = lockNumColor;
        }
        else
        {
            bg.sprite = unlockBg;
            bg.SetNativeSize();
            bg.GetComponent<RectTransform>().localScale = Vector3.one;
            bg.color = unlockBgColor;
            text.color = unlockNumColor;

            // Stars count from the left: 3 or more lights all three, 2 the first two, 1 only the
            // first, and 0 or less none.
            if (star >= 3)
                star3.IsOn = star2.IsOn = star1.IsOn = true;
            else if (star >= 2)
            {
                star1.IsOn = star2.IsOn = true;
                star3.IsOn = false;
            }
            else if (star >= 1)
            {
                star1.IsOn = true;
                star3.IsOn = star2.IsOn = false;
            }
            else
                star3.IsOn = star2.IsOn = star1.IsOn = false;
        }
    }

    public void SetSelected(bool selected)
    {
        unselectedObj.SetActive(!selected);
        playButton.gameObject.SetActive(selected);

        // Selecting swaps in the selected sprite and colors and sets the animator's
        // "expansion_light" flag.
        if (selected == true)
        {
            bg.sprite = selectedBg;
            bgAni.SetBool("expansion_light", true);
            bg.SetNativeSize();
            bg.color = selectedBgColor;
            text.color = selectedNumColor;
        }
        else
        {
            bg.sprite = unlockBg;
            bgAni.SetBool("expansion_light", false);
            bg.SetNativeSize();
            bg.GetComponent<RectTransform>().localScale = Vector3.one;
            bg.color = unlockBgColor;
            text.color = unlockNumColor;
        }
    }
}
