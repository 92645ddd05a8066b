/*
 * Declares serializable event classes and a test asset, creatable from the Mibeza/Test menu, that
 * holds an array of ChildAAnimationEvent entries.
 */
using UnityEngine;

[System.Serializable]
public class BaseAnimationEvent
{
    public string name;
}

[System.Serializable]
public class ChildAAnimationEvent : BaseAnimationEvent
{
    public float bar;
}

[System.Serializable]
public class ChildBAnimationEvent : BaseAnimationEvent
{
    public string foo;
}

[CreateAssetMenu(fileName = "Test", menuName = "Mibeza/Test", order = 1)]
public class ScriptableObjectTest : ScriptableObject
{
    public ChildAAnimationEvent[] events;
}
