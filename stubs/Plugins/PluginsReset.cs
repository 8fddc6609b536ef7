// Part of the plug-in stand-ins (VoxelBusters, iTween): clears their static state for a fresh test; called from
// EngineHost.Reset().
internal static class PluginsReset
{
    internal static void ResetForTests()
    {
        VoxelBusters.EssentialKit.MediaServices.ResetForTests();
        VoxelBusters.EssentialKit.AlertDialog.ResetForTests();
        VoxelBusters.EssentialKit.WebView.ResetForTests();
        iTween.ResetForTests();
    }
}
