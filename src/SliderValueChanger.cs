/*
 * Shows a slider's value times ten with a " TS" suffix, so 0.5 shows "5 TS".
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderValueChanger : MonoBehaviour {

    public Text text;

    public void SetNewValue(Slider originSlider)
    {
        text.text = (originSlider.value * 10).ToString() + " TS";

    }
 
}
