/*
 * Couples two sliders into a range picker. The max slider runs inverted, so MaxValue is the
 * range's top minus that slider's value, and LateUpdate keeps MinValue from passing MaxValue.
 * Whenever the Minimum or Maximum setters change a bound they set dirtyFlag, and while it is set
 * LateUpdate copies the bounds to both sliders. A change on either slider refreshes the label
 * through format, with {0} as the low value and {1} as the high one, and raises onValueChanged.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

public class MinMax : MonoBehaviour
{
    [Header("Structure")]
    public Slider min;
    public Slider max;

    public Text label;

    public float maximum = 1f;

    [Header("View")]
    public float minimum;
    public string format;

    [Header("Events")]
    public UnityEvent onValueChanged;

    public bool dirtyFlag = false;

    public float Minimum
    {
        get { return _minimum; }
        set
        {
            // Keeps the low bound at least 0.1 below the high one: with maximum 1, setting 0.95
            // stores 0.9.
            var val = Mathf.Min(value, _maximum - 0.1f);
            dirtyFlag |= val != _minimum;
            _minimum = val;
        }
    }
    public float Maximum
    {
        get { return _maximum; }
        set
        {
            var val = Mathf.Max(value, _minimum + 0.1f);
            dirtyFlag |= val != _maximum;
            _maximum = val;
        }
    }



    public float MinValue
    {
        get { return min.value; }
        set { min.value = value; }
    }
    public float MaxValue
    {
        // Example: maximum 1 and the max slider at 0.25 give a MaxValue of 0.75.
        get { return _maximum - max.value; }
        set { max.value = _maximum - value; }
    }

    public float _minimum
    {
        get { return minimum; }
        set { minimum = value; }
    }

    public float _maximum
    {
        get { return maximum; }
        set { maximum = value; }
    }

    void OnValidate()
    {
        if (_minimum >= _maximum) { _minimum = _maximum - 1f; }
        if (min != null) { min.minValue = _minimum; min.maxValue = _maximum; }
        if (max != null) { max.minValue = _minimum; max.maxValue = _maximum; }
    }

    void Awake()
    {
        min.onValueChanged.AddListener(Slider_ValueChanged);
        max.onValueChanged.AddListener(Slider_ValueChanged);
    }

    void Start()
    {
        // The argument is ignored; this call fills the label once before any slider moves.
        Slider_ValueChanged(0);
    }

    void LateUpdate()
    {
        if (dirtyFlag)
        {
            min.minValue = _minimum;
            min.maxValue = _maximum;
            max.minValue = _minimum;
            max.maxValue = _maximum;
        }

        if (MinValue > MaxValue)
        {
            MinValue = MaxValue;
        }
    }

    void Slider_ValueChanged(float value)
    {
        if (label != null && !string.IsNullOrEmpty(format))
        {
            label.text = string.Format(format, MinValue, MaxValue);
        }
        onValueChanged.Invoke();
    }
}
