/*
 * Init clears this singleton's children and instantiates the given object under it.
 */
using UnityEngine;

public class HookManager : Mibeza.Utility.Singleton<HookManager>
{
    public void Init(GameObject obj)
    {
        Mibeza.Utility.Scenegraph.DestroyChildren(this.transform);
        Instantiate(obj, this.transform);
    }

}
