/*
 * Covers each door with an invisible trigger cube so that raycasts along a path can find doors; in
 * debug mode the cube stays visible as a translucent tinted unlit mesh.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace DarkMist.MonoBehaviors
{
    public class DoorFrameCollider : MonoBehaviour
    {
        private DoorLock _Door;
        public DoorLock Door
        {
            get => _Door;
            // Setting the door also copies its world position and rotation and scales the cube to
            // 1.2 times the door's world scale, so the trigger overhangs the door. For example, a
            // door of scale (1, 2, 0.1) gives a cube of (1.2, 2.4, 0.12).
            set {
                _Door = value;

                var Xform = _Door.transform;

                transform.position = Xform.position;
                transform.localScale = Xform.lossyScale * 1.2f;
                transform.rotation = Xform.rotation;
            }
        }

        private void OnDestroy()
        {
            DarkMistBase.LogInfo("Doorframe Destroyed");
        }

        public static DoorFrameCollider Spawn(DoorLock Door)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);

            go.GetComponent<Collider>().isTrigger = true;
            var mr = go.GetComponent<MeshRenderer>();
            if ( DarkMistBase.IsDebugMode() )
            {
                mr.material = new Material(Shader.Find("HDRP/Unlit"));
                mr.material.color = new Color(.48f, 1f, 0.87f);
                mr.material.SetFloat("Alpha", 0.3f);
            } else
            {
                // Removing only the renderer hides the cube but keeps its trigger collider for
                // raycasts.
                Destroy(mr);
            }

            

            var Ret = go.AddComponent<DoorFrameCollider>();
            Ret.Door = Door;
            // SetParent keeps world pose by default, so the placement made by the Door setter
            // survives reparenting under the door's grandparent.
            go.transform.SetParent(Door.transform.parent.parent);

            return Ret;
        }
    }
}
