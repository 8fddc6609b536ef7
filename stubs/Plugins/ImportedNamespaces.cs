// Stand-in for two plug-ins whose namespaces src/ imports but whose types it does not use: Coffee.UIEffects (UI
// effects; imported by Tutorial.cs and ToggleSceneSwitcher.cs) and Assets.SimpleAndroidNotifications (Android
// notifications; imported by AccountController.cs). A placeholder type in each lets the `using` compile.
namespace Coffee.UIEffects
{
    internal static class Placeholder { }
}

namespace Assets.SimpleAndroidNotifications
{
    internal static class Placeholder { }
}
