/*
 * Exposes a Unity Canvas together with its RectTransform through one holder.
 */
using UnityEngine;

namespace Core.Canvases
{
    public interface ICanvasHolder
    {
        Canvas Canvas { get; }
        RectTransform CanvasTransform { get; }
    }
}
