 /*
  * A component with an empty Start method; it holds no state.
  */
 using UnityEngine;

 public sealed class MapEventController : SingletonMono<MapController>
 {
     public void Start()
     {

     }
 }
