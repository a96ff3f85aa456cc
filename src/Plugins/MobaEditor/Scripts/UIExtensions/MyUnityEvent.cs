using System;
using UnityEngine.Events;

namespace Plugins.MobaEditor.Scripts.UIExtensions
{
    /// <summary>
    /// Serializable UnityEvents, so that the button's events show in the inspector.
    /// </summary>
    [Serializable]
    public class MyUnityEvent : UnityEvent
    {
    }

    [Serializable]
    public class MyUnityEvent<T> : UnityEvent<T>
    {
    }

    [Serializable]
    public class MyUnityEvent<T0, T1> : UnityEvent<T0, T1>
    {
    }
}
