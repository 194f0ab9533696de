using System;

namespace CaldeLor.Lib.Base;
/// <summary>
/// Def name, value and comment
/// </summary>
public class Preference(string name, object value, string comment)
{
    /// <summary>
    /// The Name
    /// </summary>
    public string Name { get; set; } = name;
    /// <summary>
    /// The Value
    /// </summary>
    public object Value { get; set; } = value;
    /// <summary>
    /// The Comment
    /// </summary>
    public string Comment { get; set; } = comment;
    /// <summary>
    /// Returns this "Name = Value".
    /// </summary>
    public override string ToString()
    {
        // This is the "name = value" line format that PreferenceManager writes and parses.
        return $"{Name} = {Value}";
    }
    /// <summary>
    /// Value as <see cref="string"/>
    /// </summary>
    public string ValueToString => Value.ToString() ?? string.Empty;

    /// <summary>
    /// Compare the preference if it equal.
    /// </summary>
    public bool Equals(Preference preference)
    {
        if (Name.Equals(preference.Name))
        {
            // Values are compared by their text, so the int 5 and the string "5" count as equal.
            if (Value.ToString()?.Equals(preference.Value.ToString()) ?? false)
            {
                return Comment.Equals(preference.Comment);
            }
        }
        return false;
    }
    /// <summary>
    /// Gets the Value <see cref="int"/> if the Value is <see cref="int"/> 
    /// or try to parse the value into <see cref="int"/> <paramref name="ri"/>.
    /// </summary>
    public bool GetAsInt(ref int ri)
    {
        if (Value is int i)
        {
            ri = i;
            return true;
        }
        if (int.TryParse(Value.ToString(), out i))
        {
            // A successful parse replaces Value with the typed result, so later calls take the
            // fast path.
            Value = ri = i;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Gets the Value <see cref="double"/> if the Value is <see cref="double"/> 
    /// or try to parse the value into <see cref="double"/> <paramref name="rd"/>.
    /// </summary>
    public bool GetAsDouble(ref double rd)
    {
        if (Value is double d)
        {
            rd = d;
            return true;
        }
        // Parses with the current culture.
        if (double.TryParse(Value.ToString(), out d))
        {
            Value = rd = d;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Gets the Value <see cref="DateTime"/> if the Value is <see cref="DateTime"/> 
    /// or try to parse the value into <see cref="DateTime"/> <paramref name="rdt"/>.
    /// </summary>
    public bool GetAsDateTime(ref DateTime rdt)
    {
        if (Value is DateTime dt)
        {
            rdt = dt;
            return true;
        }
        // Parses with the current culture, so the date text depends on the machine's locale.
        if (DateTime.TryParse(Value.ToString(), out dt))
        {
            Value = rdt = dt;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Gets the Value <see cref="bool"/> if the Value is <see cref="bool"/> 
    /// or try to parse the value into <see cref="bool"/> <paramref name="rb"/>.
    /// </summary>
    public bool GetAsBool(ref bool rb)
    {
        if (Value is bool b)
        {
            rb = b;
            return true;
        }
        if (bool.TryParse(Value.ToString(), out b))
        {
            Value = rb = b;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Gets the Value <see cref="string"/> if the Value or <see cref="Value.ToString()"/> is not <see langword="null"/>.
    /// </summary>
    public bool GetAsString(ref string rs)
    {
        if (Value is string s)
        {
            rs = s;
            return true;
        }
        if (Value != null)
        {
            // Stores the text form, turning Value into a string from then on.
            Value = rs = Value.ToString() ?? string.Empty;
            return true;
        }
        return false;
    }
}
