using System.Linq;

public static class NumberFormatUtil
{
    /// <summary>
    /// Puts a comma between each group of three whole digits ("1234567.5" gives "1,234,567.5");
    /// decimals are kept as given and anything that is not a plain number comes back unchanged.
    /// </summary>
    public static string FormatNumber(string number)
    {
        if (string.IsNullOrEmpty(number)) return number;
        string sign = number.StartsWith("-") ? "-" : "";
        int dot = number.IndexOf('.');
        string whole = dot < 0 ? number.Substring(sign.Length) : number.Substring(sign.Length, dot - sign.Length);
        string decimals = dot < 0 ? "" : number.Substring(dot);
        if (whole.Length == 0 || !whole.All(char.IsDigit) || !decimals.Skip(1).All(char.IsDigit)) return number;

        for (int i = whole.Length - 3; i > 0; i -= 3)
        {
            whole = whole.Insert(i, ",");
        }
        return sign + whole + decimals;
    }
}
