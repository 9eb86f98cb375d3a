/*
 * Draws an editor gizmo in GizmoColor for the object's collider. It checks BoxCollider, then
 * MeshCollider, then CapsuleCollider, and draws only the first one present. If that collider is
 * disabled, nothing is drawn, even if another kind is attached. Boxes and meshes are drawn through
 * a full position-rotation-scale matrix. A capsule is drawn as a row of spheres with scale applied
 * by hand.
 */
using UnityEngine;

public class DrawGizmo : MonoBehaviour
{
    public Color GizmoColor = new Color(0f, 0.9f, 1.0f, 0.5f);

    void OnDrawGizmos()
    {
        Gizmos.color = GizmoColor;

        if(this.GetComponent<BoxCollider>() != null)
        {
            BoxCollider col = this.GetComponent<BoxCollider>();

            if(!col.enabled)
                return;

            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
            Gizmos.DrawCube(col.center, col.size);
        }
        else if(this.GetComponent<MeshCollider>() != null)
        {
            MeshCollider col = this.GetComponent<MeshCollider>();

            if(!col.enabled)
                return;
            
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
            Gizmos.DrawMesh(col.sharedMesh);
        }
        else if(this.GetComponent<CapsuleCollider>() != null)
        {
            CapsuleCollider col = this.GetComponent<CapsuleCollider>();
            
            if(!col.enabled)
                return;

            // Scale is left out of this matrix, so spheres stay round; height, radius and centre
            // are scaled by hand below.
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
            
            // Direction 0, 1 and 2 are the X, Y and Z axes. Radius takes the larger of the two scales
            // across the direction.
            float height = (col.direction == 1? transform.lossyScale.y : (col.direction == 0? transform.lossyScale.x : transform.lossyScale.z)) * col.height;
            // For a Y-axis capsule with lossyScale (2,3,1), height 2 and radius 0.5, height
            // becomes 3*2 = 6 and radius max(2,1)*0.5 = 1.
            float radius = (col.direction == 0? Mathf.Max(transform.lossyScale.y, transform.lossyScale.z) : Mathf.Max(transform.lossyScale.x, col.direction == 1? transform.lossyScale.z : transform.lossyScale.y)) * col.radius;

            // With height 6 and radius 1 the ratio is 6, so spheres 1 through 5 sit at offsets 3-1
            // through 3-5, that is 2, 1, 0, -1 and -2 along Y from the scaled centre. A ratio of 2
            // or less draws one sphere at the centre.
            if(Mathf.CeilToInt(height / radius) > 2)
            {
                //First sphere is handled by col.center
                for(int i = 1; i < Mathf.CeilToInt(height / radius); i++)
                {
                    Vector3 sphereCenter = Vector3.Scale(transform.lossyScale, col.center);
                
                    if(col.direction == 1)
                    {
                        sphereCenter.y += height * .5f;
                        sphereCenter.y -= i * radius;
                    }
                    else if(col.direction == 0)
                    {
                        sphereCenter.x += height * .5f;
                        sphereCenter.x -= i * radius;
                    }
                    else if(col.direction == 2)
                    {
                        sphereCenter.z += height * .5f;
                        sphereCenter.z -= i * radius;
                    }

                    Gizmos.DrawSphere(sphereCenter, radius);
                }
            }
            else
            {
                Gizmos.DrawSphere(Vector3.Scale(transform.lossyScale, col.center), radius);
            }
        }
    }
}
