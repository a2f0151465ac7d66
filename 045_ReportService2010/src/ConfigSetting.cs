/*
 * Typed configuration setting that holds an optional explicit value and an optional default, and
 * GetValue prefers the explicit one. SetValue turns text into T0: enums go through Enum.Parse,
 * booleans through a lookup table and then Convert.ChangeType, and all other types through
 * Convert.ChangeType. Argument, format, cast and overflow failures are rewrapped as
 * InvalidSettingValueException naming the setting.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal sealed class ConfigSetting<T0> : NamedEntry
{
    private bool hasExplicitValue;

    private T0 explicitValue;

    private bool hasDefault;

    private T0 defaultValue;

    public ConfigSetting(string name, string description)
        : base(name, description)
    {
    }

    public ConfigSetting(string name, string description, T0 defaultValue)
        : base(name, description)
    {
        SetDefaultValue(defaultValue);
    }

    /// <summary>
    /// Three resolved keys map to true and three to false. ParseBoolean lowercases and trims the
    /// input before lookup, so a key can only match if its resolved text is already lowercase with
    /// no outer spaces.
    /// </summary>
    private static readonly Dictionary<string, bool> BooleanValues = new Dictionary<string, bool>
    {
        { StringResolver.GetString(-1851561870), true },
        { StringResolver.GetString(-1851561880), true },
        { StringResolver.GetString(-1851565942), true },
        { StringResolver.GetString(-1851561887), false },
        { StringResolver.GetString(-1851561962), false },
        { StringResolver.GetString(-1851561972), false }
    };

    [SpecialName]
    public override bool IsValueSet()
    {
        // True when an explicit value or a default exists, which is exactly when GetValue does not
        // throw.
        if (!HasExplicitValue() && !HasDefault())
        {
            return false;
        }
        return true;
    }

    public T0 GetValue()
    {
        // The explicit value wins over the default: with default 5 and SetValue("7") on an int
        // setting, the result is 7.
        if (HasExplicitValue())
        {
            return GetExplicitValue();
        }
        if (HasDefault())
        {
            return GetDefaultValue2();
        }
        throw new SettingExceptions.SettingNotSetException(Name());
    }

    public bool HasExplicitValue()
    {
        return hasExplicitValue;
    }

    public T0 GetExplicitValue()
    {
        return explicitValue;
    }

    public void SetExplicitValue(T0 value)
    {
        explicitValue = value;
        // The flag, not the value, marks the setting as set, so an explicit null or default(T0)
        // still counts as set.
        hasExplicitValue = true;
    }

    public override void SetValue(string value)
    {
        try
        {
            // ArgumentNullException is an ArgumentException, so the filter below catches it and
            // callers receive InvalidSettingValueException carrying a null value.
            if (value == null)
            {
                throw new ArgumentNullException(StringResolver.GetString(-1851561984));
            }
            SetExplicitValue((T0)ConvertValue(value, typeof(T0)));
        }
        catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is InvalidCastException || ex is OverflowException)
        {
            throw new SettingExceptions.InvalidSettingValueException(Name(), value, ex);
        }
    }

    [SpecialName]
    public override bool HasDefault()
    {
        return hasDefault;
    }

    public T0 GetDefaultValue2()
    {
        return defaultValue;
    }

    public void SetDefaultValue(T0 value)
    {
        defaultValue = value;
        hasDefault = true;
    }

    public override object GetDefaultValue()
    {
        return GetDefaultValue2();
    }

    private static object ConvertValue(object value, System.Type type)
    {
        // The enum check comes first. For T0 int, "42" skips both branches and Convert.ChangeType
        // gives 42, while "abc" raises FormatException.
        if (IsEnumType(type) && value is string)
        {
            return ParseEnum(value as string, type);
        }
        if (IsBooleanType(type) && value is string)
        {
            return ParseBoolean(value as string);
        }
        return ChangeValueType(value, type);
    }

    private static bool IsEnumType(System.Type type)
    {
        return type.IsEnum;
    }

    private static object ParseEnum(string value, System.Type type)
    {
        return Enum.Parse(type, value);
    }

    private static bool IsBooleanType(System.Type type)
    {
        return type == typeof(bool);
    }

    private static object ParseBoolean(string value)
    {
        value = value.ToLower().Trim();
        if (BooleanValues.ContainsKey(value))
        {
            return BooleanValues[value];
        }
        // Text not found in the table goes to Convert.ChangeType in its lowercased, trimmed form.
        return ChangeValueType(value, typeof(bool));
    }

    private static object ChangeValueType(object value, System.Type type)
    {
        return Convert.ChangeType(value, type);
    }
}
