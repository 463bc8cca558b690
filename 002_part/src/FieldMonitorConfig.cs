/*
 * Bundles an object with one of its instance fields, looked up by name including non-public ones,
 * plus a tab name, so callers can read and write that field by reflection.
 */
using System.Reflection;
using UnityEngine;

public class FieldMonitorConfig
{
    public object Instance { get; }
    public FieldInfo Field { get; }
    public string TabName { get; }

    public FieldMonitorConfig(object instance, string fieldName, string tabName)
    {
        Instance = instance;
        Field = instance.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        TabName = tabName;
    }

    public object GetValue() => Field.GetValue(Instance);
    public void SetValue(object value) => Field.SetValue(Instance, value);
}
