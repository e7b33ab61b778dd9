/*
 * Yarn Spinner variable storage that keeps every dialogue variable in one static dictionary, keyed
 * by its $-prefixed name and holding a type label and the boxed value. SetValue and
 * SetAllVariables write only after ValidateVariableName accepts the name. TryGetValue reads values
 * back with a strict type check, and GetAllVariables splits the entries by runtime type. OnSave
 * copies the entries into a list on this instance, and OnLoad rebuilds the dictionary from that
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;

public class QuatelixVariableStorage : VariableStorageBehaviour
{
    /// <summary>
    /// Static, so every instance of this storage reads and writes the same variables, and they
    /// outlive any single instance.
    /// </summary>
    private static Dictionary<string, variableInfo> yarnVariables = new Dictionary<string, variableInfo>();
    /// <summary>
    /// The variables as OnSave last listed them; null until the first save.
    /// </summary>
    private List<variableInfo> SavedYarnInformation;
    //assign variables by calling the methods seen below in other scripts
    

    private void Awake()
    {
    }
    public override void SetValue(string variableName, bool boolValue)
    {
        ValidateVariableName(variableName);
        // The indexer replaces any earlier entry with the same name, even one of another type, so
        // each name holds one value at a time.
        yarnVariables[variableName] = new variableInfo
        {
            YarnName = variableName,
            Type = "Bool",
            Value = boolValue
        };
    }

    public override void SetValue(string variableName, float floatValue)
    {
        ValidateVariableName(variableName);
        yarnVariables[variableName] = new variableInfo
        {
            YarnName = variableName,
            Type = "Float",
            Value = floatValue
        };
    }

    public override void SetValue(string variableName, string stringValue)
    {
        ValidateVariableName(variableName);
        yarnVariables[variableName] = new variableInfo
        {
            YarnName = variableName,
            Type = "String",
            Value = stringValue
        };
    }

    public override bool TryGetValue<T>(string variableName, out T result)
    {
        ValidateVariableName(variableName);
        // A missing name gives false and default(T) rather than an exception; a name without $ has
        // already thrown above.
        if (yarnVariables.ContainsKey(variableName) == false)
        {
            result = default;
            return false;
        }

        // We found a value! Before we return it, make sure it's the
        // right type.
        var foundInfo = yarnVariables[variableName];
        // The runtime type must equal T exactly: a stored float read as float succeeds, but asking
        // for object or double throws instead of converting.
        if (typeof(T) == foundInfo.Value.GetType())
        {
            result = (T)foundInfo.Value;
            return true;
        }
        else
        {
            throw new InvalidCastException($"Variable {variableName} exists, but is the wrong type (expected {typeof(T)}, got {foundInfo.Value.GetType()}");
        }

    }

    private void ValidateVariableName(string variableName)
    {
        // For example, "gold" throws ArgumentException while "$gold" passes; nothing past the
        // first character is checked.
        if (variableName.StartsWith("$") == false)
        {
            throw new System.ArgumentException(variableName + " is not a valid variable name: Yarn Variable names must start with '$'. (Did you mean to use '$" + variableName + "'?)");
        }
    }

    public override bool Contains(string variableName)
    {
        // No name check here, so a name without $ just returns false instead of throwing.
        return yarnVariables.ContainsKey(variableName);
    }

    public void OnSave()
    {
        // The list is kept in SavedYarnInformation, where OnLoad reads it back.
        List<variableInfo> vInfo = new List<variableInfo>();
        foreach (KeyValuePair<string, variableInfo> pair in yarnVariables)
        {
            vInfo.Add(pair.Value);
        }
        // The list lives on this instance while the variables are static, so OnLoad restores only
        // what OnSave on the same instance stored.
        SavedYarnInformation = vInfo;
    }

    public void OnLoad()
    {
        // Without a save nothing changes; otherwise every variable is replaced by the saved ones.
        if (SavedYarnInformation != null)
        {
            Clear();
            foreach (variableInfo vInfo in SavedYarnInformation)
            {
                // Keys come from YarnName, which SetValue always sets equal to the dictionary key,
                // so the rebuilt dictionary has the saved keys.
                yarnVariables.Add(vInfo.YarnName, vInfo);
            }
        }
    }

    public override void Clear()
    {
        yarnVariables.Clear();
    }

    public override (Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools) GetAllVariables()
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, string> strings = new Dictionary<string, string>();
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        foreach (KeyValuePair<string, variableInfo> pair in yarnVariables)
        {
            // Values of any other runtime type match no case and appear in none of the three
            // dictionaries.
            switch (pair.Value.Value)
            {
                case float floatValue:
                    floats[pair.Key] = floatValue;
                    break;
                case string stringValue:
                    strings[pair.Key] = stringValue;
                    break;
                case bool boolValue:
                    bools[pair.Key] = boolValue;
                    break;
            }
        }
        return (floats, strings, bools);
    }

    public override void SetAllVariables(Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools, bool clear = true)
    {
        if (clear)
        {
            Clear();
        }
        // Each entry goes through SetValue, so a key without $ throws partway, after earlier
        // entries are already written. If a key appears in more than one dictionary, the bool loop
        // runs last and wins.
        foreach (KeyValuePair<string, float> pair in floats)
        {
            SetValue(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, string> pair in strings)
        {
            SetValue(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, bool> pair in bools)
        {
            SetValue(pair.Key, pair.Value);
        }
    }
}
