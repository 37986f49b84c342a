/*
 * An empty component that has no behavior.
 */
using UnityEngine;

public class AttributeDroplet : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
