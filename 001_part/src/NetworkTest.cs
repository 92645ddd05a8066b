using UnityEngine;

/// <summary>
/// Placeholder behaviour with no logic; adding it to a scene does nothing.
/// </summary>
public class NetworkTest : MonoBehaviour
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
      
    }
}
