// Stand-ins for small plug-ins the code names: Unity Standard Assets' Bloom and BloomOptimized
// image effects (nothing is drawn; only Behaviour.enabled is used), the OneSignal SDK class (its
// LOG_LEVEL enum), judah4's HSV ColorPicker, Dented Pixel's FPS Graph (FPSGraphC, type only) and
// the LeanTween namespace DentedPixel (imported, nothing used).
using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityStandardAssets.ImageEffects
{
    public class Bloom : MonoBehaviour { }
    public class BloomOptimized : MonoBehaviour { }
}

namespace DentedPixelPerformance
{
    public class FPSGraphC : MonoBehaviour { }
}

namespace DentedPixel
{
    internal static class NamespacePlaceholder { }
}

public class OneSignal
{
    public enum LOG_LEVEL { NONE, FATAL, ERROR, WARN, INFO, DEBUG, VERBOSE }
}

[Serializable]
public class ColorChangedEvent : UnityEvent<Color> { }

public class ColorPicker : MonoBehaviour
{
    public ColorChangedEvent onValueChanged = new ColorChangedEvent();
    Color _color = Color.red;

    // Setting the colour raises onValueChanged with it.
    public Color CurrentColor
    {
        get => _color;
        set { _color = value; onValueChanged.Invoke(value); }
    }
}
