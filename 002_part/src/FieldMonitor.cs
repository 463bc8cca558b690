using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using System.Reflection;

/// <summary>
/// Builds a debug panel of sliders bound to fields by reflection, one tab button per tab name, with
/// sliders kept in sync with the live field values every frame.
/// </summary>
public class FieldMonitor : MonoBehaviour
{
    public GameObject panel;
    public GameObject buttonPrefab;
    public GameObject sliderPrefab;

    private Dictionary<string, List<FieldInfo>> monitoredFields = new Dictionary<string, List<FieldInfo>>();
    private Dictionary<string, object> monitoredObjects = new Dictionary<string, object>();
    private Dictionary<string, List<GameObject>> tabElements = new Dictionary<string, List<GameObject>>();
    private Dictionary<string, Slider> fieldSliders = new Dictionary<string, Slider>(); // Dictionary to store sliders by tab and field name

    private int tabCount = 0;

    /// <summary>
    /// The field may be public or private but must be an instance field; statics are not found and
    /// only get a logged error. A tab is created on first use of its name, even when the field
    /// lookup then fails.
    /// </summary>
    public void AddFieldToMonitor(object obj, string fieldName, string tabName)
    {
        if (!monitoredFields.ContainsKey(tabName))
        {
            monitoredFields[tabName] = new List<FieldInfo>();
            tabElements[tabName] = new List<GameObject>();

            CreateTab(tabName);
        }

        FieldInfo field = obj.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (field != null)
        {
            monitoredFields[tabName].Add(field);
            // Keyed as tab plus underscore plus field name, so adding the same field to the same
            // tab twice replaces the object and slider entries while the field stays listed twice.
            monitoredObjects[tabName + "_" + fieldName] = obj;

            CreateFieldSlider(tabName, field, obj);
        }
        else
        {
            Debug.LogError($"Field '{fieldName}' not found in object of type '{obj.GetType()}'.");
        }
    }

    private void CreateTab(string tabName)
    {
        GameObject tabButton = Instantiate(buttonPrefab, panel.transform);
        Button button = tabButton.GetComponent<Button>();
        tabButton.GetComponentInChildren<TextMeshProUGUI>().text = tabName;

        RectTransform tabButtonRectTransform = tabButton.GetComponent<RectTransform>();
        tabButtonRectTransform.anchorMin = new Vector2(0f, 1f); // Anchor to top-left corner
        tabButtonRectTransform.anchorMax = new Vector2(0f, 1f); // Anchor to top-left corner
        tabButtonRectTransform.pivot = new Vector2(0f, 1f); // Pivot at the top-left corner

        // Each new tab sits 500 units right of the previous one, so tab three starts at x = 1000.
        tabButtonRectTransform.anchoredPosition = new Vector2(tabCount * 500, 0); // Position tabs to the right
        button.onClick.AddListener(() => ShowTab(tabName));
        tabCount++;
    }

    private void CreateFieldSlider(string tabName, FieldInfo fieldInfo, object obj)
    {
        GameObject sliderObject = Instantiate(sliderPrefab, panel.transform);
        Slider slider = sliderObject.GetComponent<Slider>();

        TextMeshProUGUI text = sliderObject.GetComponentInChildren<TextMeshProUGUI>();
        text.text = fieldInfo.Name;
        // The value is set before the range is narrowed to 0..100, so a starting value outside
        // that range ends up clamped by the slider. Convert.ToSingle throws for field types it
        // cannot convert.
        slider.value = Convert.ToSingle(fieldInfo.GetValue(obj)); 
        slider.minValue = 0;
        slider.maxValue = 100;
        string sliderKey = tabName + "_" + fieldInfo.Name;
        fieldSliders[sliderKey] = slider;

        // Set the slider's anchor and pivot to the top-left corner
        RectTransform sliderRectTransform = sliderObject.GetComponent<RectTransform>();
        sliderRectTransform.anchorMin = new Vector2(0f, 1f);
        sliderRectTransform.anchorMax = new Vector2(0f, 1f);
        sliderRectTransform.pivot = new Vector2(0f, 1f);

        // Calculate the position for the slider to be placed below the tab button
        float yOffset = -200; // Start just below the button
        // Each earlier slider in this tab pushes the new one down by its height plus 100; with
        // 30-unit sliders the third one lands at -200 - 2 * 130 = -460.
        foreach (var existingSlider in tabElements[tabName])
        {
            yOffset -= existingSlider.GetComponent<RectTransform>().rect.height + 100f; // Adjust gap between sliders
        }

        // Set the slider's anchored position
        sliderRectTransform.anchoredPosition = new Vector2(400, yOffset); // Start below the button

        tabElements[tabName].Add(sliderObject);

        // Initially hide the slider
        sliderObject.SetActive(false);

        // Registered after the initial value is set, so building the slider never writes back to
        // the field; Update sets the value without notifying, so only a drag writes the field.
        slider.onValueChanged.AddListener((value) => SetFieldValue(fieldInfo, obj, value));
    }

    private void ShowTab(string tabName)
    {
        // Hide all sliders
        foreach (var tab in tabElements)
        {
            foreach (var element in tab.Value)
            {
                element.SetActive(false);
            }
        }

        // Show sliders for the selected tab
        foreach (var element in tabElements[tabName])
        {
            element.SetActive(true);
        }
    }

    /// <summary>
    /// Only int, float and double are written; int truncates, so 42.9 becomes 42.
    /// </summary>
    private void SetFieldValue(FieldInfo fieldInfo, object obj, float value)
    {
        if (fieldInfo.FieldType == typeof(int))
        {
            fieldInfo.SetValue(obj, (int)value);
        }
        else if (fieldInfo.FieldType == typeof(float))
        {
            fieldInfo.SetValue(obj, value);
        }
        else if (fieldInfo.FieldType == typeof(double))
        {
            fieldInfo.SetValue(obj, (double)value);
        }
        else
        {
            Debug.LogError("Unsupported field type.");
        }
    }

    void Update()
    {
        // Pushes the field values into the sliders every frame, which overrides drags when the
        // field is also written elsewhere.
        foreach (var tab in monitoredFields)
        {
            string tabName = tab.Key;
            foreach (var field in tab.Value)
            {
                string sliderKey = tabName + "_" + field.Name;
                if (fieldSliders.TryGetValue(sliderKey, out Slider fieldSlider))
                {
                    var instance = monitoredObjects[sliderKey];
                    fieldSlider.SetValueWithoutNotify(Convert.ToSingle(field.GetValue(instance)));
                }
            }
        }
    }

    /// <summary>
    /// Hides sliders already placed under the panel so only sliders from a selected tab are
    /// visible.
    /// </summary>
    void Start()
    {
        foreach (Transform child in panel.transform)
        {
            Slider slider = child.GetComponent<Slider>();
            if (slider != null)
            {
                slider.gameObject.SetActive(false);
            }
        }
    }
}
