/*
 * Builds a debug menu in code at runtime. Each monitored field gets a FieldMonitorConfig and a
 * text label, and float or int fields also get a 0–100 slider. These sit inside a per-tab panel
 * that is created on first use. Tab buttons switch which panel is active. Update rewrites every
 * label from the live field value each frame, and slider drags write back through the config.
 * ToggleDebugMenu flips only the tab button container, not tabContentContainer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FieldMonitorManager : MonoBehaviour
{
    public GameObject tabsContainer;
    public GameObject tabContentContainer;

    private List<FieldMonitorConfig> fieldConfigs = new List<FieldMonitorConfig>();
    private Dictionary<string, TabConfig> tabs = new Dictionary<string, TabConfig>();

    public void AddFieldToMonitor(object instance, string fieldName, string tabName)
    {
        // The config resolves the FieldInfo once, so every later read and write reuses it with the
        // same instance.
        var config = new FieldMonitorConfig(instance, fieldName, tabName);
        fieldConfigs.Add(config);

        // Tabs are keyed by name, so a repeated tabName reuses its panel; creating the tab here
        // must come before the lookup below, which would otherwise throw.
        if (!tabs.ContainsKey(tabName))
        {
            CreateTab(tabName);
        }

        var tab = tabs[tabName];
        // Update finds this label again by its GameObject name (field name plus "Text"), so
        // changing this naming stops the per-frame refresh.
        var textObject = new GameObject(fieldName + "Text");
        textObject.transform.SetParent(tab.TabPanel.transform, false);
        var text = textObject.AddComponent<Text>();
        text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        text.color = Color.black;
        text.text = fieldName + ": " + config.GetValue();

        // Fields of any other type get only the label, with no slider.
        if (config.Field.FieldType == typeof(float) || config.Field.FieldType == typeof(int))
        {
            // Create Slider
            var sliderObject = new GameObject(fieldName + "Slider");
            sliderObject.transform.SetParent(tab.TabPanel.transform, false);
            var slider = sliderObject.AddComponent<Slider>();
            // The range is set before the value, so an initial value outside 0–100 is clamped on
            // the slider only; a field holding 250 shows at 100 and the field keeps 250.
            slider.minValue = 0;
            slider.maxValue = 100;
            if (config.Field.FieldType == typeof(float))
            {
                slider.value = (float)config.GetValue();
            }
            else if (config.Field.FieldType == typeof(int))
            {
                slider.value = (int)config.GetValue();
            }
            // The listener is added after the initial value, so building the slider never writes
            // back into the field.
            slider.onValueChanged.AddListener(value => OnSliderValueChanged(config, value));
        }
    }

    private void CreateTab(string tabName)
    {
        var tabObject = new GameObject(tabName + "Button");
        // Passing false keeps the new object's local layout values relative to the container
        // instead of preserving its world position.
        tabObject.transform.SetParent(tabsContainer.transform, false);
        var tabButton = tabObject.AddComponent<Button>();

        var tabTextObject = new GameObject(tabName + "Text");
        tabTextObject.transform.SetParent(tabObject.transform, false);
        var tabText = tabTextObject.AddComponent<Text>();
        tabText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        tabText.color = Color.black;
        tabText.text = tabName;

        // Set a background color to make the tab visible
        var image = tabObject.AddComponent<Image>();
        image.color = Color.gray;

        var tabPanel = new GameObject(tabName + "Panel");
        tabPanel.transform.SetParent(tabContentContainer.transform, false);
        // Panels start hidden; ShowTab is the only place that activates one.
        tabPanel.SetActive(false);

        var tabConfig = new TabConfig(tabName, tabPanel);
        tabs.Add(tabName, tabConfig);

        tabButton.onClick.AddListener(() => ShowTab(tabName));
    }

    private void ShowTab(string tabName)
    {
        // Hiding every panel before activating the chosen one leaves exactly one tab panel
        // visible.
        foreach (var tab in tabs.Values)
        {
            tab.TabPanel.SetActive(false);
        }
        tabs[tabName].TabPanel.SetActive(true);
    }

    private void Update()
    {
        // Each config scans all children of its tab's panel for the matching label, so the work
        // per frame grows with fields times panel children.
        foreach (var config in fieldConfigs)
        {
            var tab = tabs[config.TabName];
            foreach (Transform child in tab.TabPanel.transform)
            {
                var text = child.GetComponent<Text>();
                if (text != null && text.name == config.Field.Name + "Text")
                {
                    text.text = config.Field.Name + ": " + config.GetValue();
                }
            }
        }
    }

    private void OnSliderValueChanged(FieldMonitorConfig config, float value)
    {
        if (config.Field.FieldType == typeof(float))
        {
            config.SetValue(value);
        }
        else if (config.Field.FieldType == typeof(int))
        {
            // An int field gets the truncated slider value; 42.7 becomes 42.
            config.SetValue((int)value);
        }
    }

    public void ToggleDebugMenu()
    {
        tabsContainer.SetActive(!tabsContainer.activeSelf);
    }
}
