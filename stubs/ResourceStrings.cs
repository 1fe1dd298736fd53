// Stand-in for the program's hidden-string table. It decodes nothing and holds no text: every key
// comes back as its own number followed by "|*.*", so each text stays distinct and non-empty and a
// file dialog's Filter stays well-formed.
namespace ResourceStrings
{
    internal static class Lookup
    {
        internal static string DecryptString(int key) => key + "|*.*";
    }
}
