/// <summary>
/// Helpers for objects made by the PSD exporter.
/// </summary>
public static class FastGUIHelper
{
    /// <summary>
    /// The name shared by all copies of an exported object: its name without the copy number the
    /// exporter gives each copy and the separator before it, e.g. "umbrella_2", "umbrella 2",
    /// "umbrella (2)" and "umbrella2" all give "umbrella". A name with no copy number is returned
    /// as it is.
    /// </summary>
    public static string WorkOutUniqueName(string name)
    {
        int end = name.Length;

        if (end > 0 && name[end - 1] == ')')
        {
            --end;
        }

        int digitsEnd = end;
        while (end > 0 && char.IsDigit(name[end - 1]))
        {
            --end;
        }

        // No copy number, or a name made only of digits: keep the name.
        if (end == digitsEnd || end == 0)
        {
            return name;
        }

        while (end > 0 && (name[end - 1] == '_' || name[end - 1] == ' ' || name[end - 1] == '-' || name[end - 1] == '('))
        {
            --end;
        }

        return end == 0 ? name : name.Substring(0, end);
    }
}
