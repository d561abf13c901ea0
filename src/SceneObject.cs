/*
 * Abstract base for clickable map entities, with a click event carrying the entity context, a
 * coordinate, setup from a context and a flashlight alpha hook.
 */
using System;
using UnityEngine;

public abstract class SceneObject : MonoBehaviour
{
    public abstract event Action<IEntityContext> OnClicked;

    public abstract LatLng Coordinate { get; set; }
    
    public abstract void Init(IEntityContext context);
    public abstract void ActivateFlashlightMode(float alpha);
}
