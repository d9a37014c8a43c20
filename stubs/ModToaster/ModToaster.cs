// Stand-in for the installed ModToaster 2.5 program: it does nothing; only its name and file
// version are looked at.
internal static class ModToaster
{
    private static void Main()
    {
    }
}
