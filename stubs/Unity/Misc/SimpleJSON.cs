// Stand-in for the SimpleJSON package: only its namespace, which a script imports without using.
namespace SimpleJSON
{
    internal static class Placeholder
    {
    }
}
