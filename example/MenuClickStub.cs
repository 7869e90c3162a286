// Until the menu helper's ClickMenu arrives (the lead deletes this file on merge).
internal static partial class Commands
{
    private static bool ClickMenu(string l) => false;
}
