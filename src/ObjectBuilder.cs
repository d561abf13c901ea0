/*
 * Abstract base for components that build GameObjects from a batch of entity contexts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;

public abstract class ObjectBuilder : MonoBehaviour
{
    public abstract Task<List<GameObject>> HandleEntitiesBatchCreated(List<IEntityContext> contexts);
}
