/*
 * Fills one statistic row: a name, a value text, and a fill bar whose Image.fillAmount takes a
 * share from 0 to 1.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Brareto.Scripts.DataTypes;

public class StatisticTemplate : MonoBehaviour {
    public Text statisticName;
    public Text valueText;
    public GameObject valueBarGameobj;
    public Image valueBar;
    public bool isPercentValue;

    public UserStatisticData statisticData;
    public UserStatisticTopicData statisticTopicData;

    public void Initialize(UserStatisticData data) {
        statisticData = data;
        statisticName.text = data.UserStatType.statistic_name;
        
        // isPercentValue is set on the prefab. For example, a value of 75 shows "75%" and fills
        // the bar to 0.75.
        if (isPercentValue) {
            valueBarGameobj.SetActive(true);
            valueText.text = data.statistic_value + "%";
            valueBar.fillAmount = data.statistic_value / 100f;
        }
        else {
            valueBarGameobj.SetActive(false);
            valueText.text = data.statistic_value + "";
        }
    }
    
    public void Initialize(UserStatisticTopicData data) {
        statisticTopicData = data;
        statisticName.text = data.category_name;
        
        valueBarGameobj.SetActive(true);
        float winRatio; // from 0 to 1
        
        // For example, 3 right and 1 wrong give 3/4 = 0.75, shown as 75%. The int cast truncates,
        // so 2 right out of 3 shows 66%. With no wrong answers the ratio is 1, even when there are
        // no right answers either.
        if (data.total_wrong_answers > 0) {
            winRatio = ((float) data.total_right_answers / (data.total_wrong_answers + data.total_right_answers));
        }
        else {
            winRatio = 1;
        }
        
        Debug.Log(winRatio);
        valueText.text = (int)(winRatio*100) + "%";
        valueBar.fillAmount = winRatio;
    }
}
