// Stand-in, not the real thing: the code hides some of its own strings behind i.cf(number), and
// the table behind those numbers is not part of this repository. This stand-in decodes nothing:
// cf hands back the key itself as text, so it matches no real text.
namespace WebUtils
{
    internal static class i
    {
        internal static string cf(int key)
        {
            return key.ToString();
        }
    }
}
