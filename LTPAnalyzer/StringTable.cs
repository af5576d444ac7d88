/*
 * Stands for the strings the code hides behind numbers. It holds no table and decodes nothing: an id
 * comes back as its digits ("32554"), and the data shipped with the program (INI sections and keys,
 * the report template) uses that same text.
 */
using System.Globalization;

static class StringTable
{
    public static string LookupString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
