/*
 * Defines a MonoBehaviour with no members, so attaching it adds no behaviour.
 */
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;

public class LayerSwitcher : MonoBehaviour
{
  
}
