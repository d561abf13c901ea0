/*
 * Has no behaviour, because Awake and OnDestroy both have empty bodies.
 */
using UnityEngine;

public class RouteLoader: MonoBehaviour
{
    void Awake()
    {
    }

    private void OnDestroy()
    {
    }
}
