using UnityEngine.EventSystems;

public class ExtendedStandaloneInputModule : StandaloneInputModule
{
    /// <summary>
    /// This is the most recently awakened module. GetPointerEventData needs one to have awoken
    /// first.
    /// </summary>
    private static ExtendedStandaloneInputModule _instance;

    /// <summary>
    /// Give the pointer event data of the given pointerId (mouse buttons).
    /// </summary>
    public static PointerEventData GetPointerEventData(int pointerId = PointerInputModule.kMouseLeftId)
    {
        // With create set to true, pointer data is created if none exists yet for this id.
        _instance.GetPointerData(pointerId, out var pointerEventData, true);

        return pointerEventData;
    }

    protected override void Awake()
    {
        base.Awake();
        _instance = this;
    }
}
