/*
 * String-valued store keyed by BagPropertyName whose lookups never throw for a missing name.
 */
using System.Collections.Generic;

namespace Velnelor.Desktop.Core.CommandProcessor;

public class CommandPropertyBag
{
    private readonly Dictionary<BagPropertyName, string> _bagContents = new();

    /// <summary>
    /// Throws on a duplicate name, as Dictionary.Add does.
    /// </summary>
    public void Add(BagPropertyName name, string value)
    {
        _bagContents.Add(name, value);
    }

    public string Get(BagPropertyName name)
    {
        // A missing name yields an empty string instead of an exception.
        if (!_bagContents.ContainsKey(name))
            return string.Empty;
        return _bagContents[name];
    }
}
